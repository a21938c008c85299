// Stand-in for the client of the AccuWeather web service, whose host and partner code cannot be had
// here. It offers what the calendar calls and makes no network request: every look-up completes at
// once with an error, so the calendar keeps showing no weather.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MailClient.Utils
{
    public class AccuWeatherProvider
    {
        public enum TemperatureFormat
        {
            Celsius,
            Farenheit
        }

        /// <summary>
        /// The forecast for one day.
        /// </summary>
        public class DayForecast
        {
            public DateTime Date { get; set; }
            public TemperatureFormat Format { get; set; }
            public int DayHigh { get; set; }
            public int NightLow { get; set; }
            public Bitmap DayIcon { get; set; }
            public Bitmap NightIcon { get; set; }
            public string ShortDayText { get; set; }
            public DateTime SunRise { get; set; }
            public DateTime SunSet { get; set; }
        }

        /// <summary>
        /// A place the weather is looked up for.
        /// </summary>
        public class CityInfo
        {
            public string Code { get; set; }
            public string CityName { get; set; }
            public string State { get; set; }
        }

        public class WeatherResultEventArgs : EventArgs
        {
            public WeatherResultEventArgs(Exception error)
            {
                Error = error;
                DayForecasts = new List<DayForecast>();
            }

            public Exception Error { get; private set; }
            public int Temperature { get; set; }
            public int Humidity { get; set; }
            public string Text { get; set; }
            public Bitmap Icon { get; set; }
            public IList<DayForecast> DayForecasts { get; private set; }
        }

        public class IPCityLookupEventArgs : EventArgs
        {
            public IPCityLookupEventArgs(Exception error)
            {
                Error = error;
            }

            public Exception Error { get; private set; }
            public CityInfo City { get; set; }
        }

        public event EventHandler<WeatherResultEventArgs> GetWeatherCompleted;
        public event EventHandler<IPCityLookupEventArgs> IPCityLookupCompleted;

        public AccuWeatherProvider(TemperatureFormat format)
        {
            Format = format;
        }

        public TemperatureFormat Format { get; set; }

        /// <summary>
        /// Completes with an error: the weather service is not reachable from here.
        /// </summary>
        public void GetWeather(string locationCode)
        {
            GetWeatherCompleted?.Invoke(this, new WeatherResultEventArgs(Unavailable()));
        }

        /// <summary>
        /// Completes with an error: the place of this machine is not looked up.
        /// </summary>
        public void IPCityLookupAsync()
        {
            IPCityLookupCompleted?.Invoke(this, new IPCityLookupEventArgs(Unavailable()));
        }

        static Exception Unavailable()
        {
            return new InvalidOperationException("The weather service is not available.");
        }
    }
}
