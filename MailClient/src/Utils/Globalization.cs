namespace MailClient.Utils
{
  public static class Globalization
  {
    /// <summary>
    /// Returns the input unchanged; no translation lookup happens.
    /// </summary>
    public static string Localize(string input)
    {
      return input;
    }

    public static string Localize(string input, params object[] args)
    {
      // Invariant culture makes numbers and dates format identically on every machine; mismatched
      // placeholders throw FormatException.
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, input, args);
    }
  }
}
