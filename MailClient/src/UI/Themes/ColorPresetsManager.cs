/*
 * Loads color presets from the ColorPresets table and turns each row into a ColorPreset whose
 * colors come from 32-bit ARGB integers. One shared instance looks up presets by id and caches
 * each one it finds, so later calls skip the query. Initialize must run before the first lookup
 * because it creates that cache. Enumerating the manager opens a separate reader over every row in
 * id order and builds fresh presets without reading or filling the cache.
 */
namespace MailClient.UI.Themes
{
	using MailClient.Db;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Drawing;

	public sealed class ColorPresetsManager : IEnumerable<ColorPreset>, IEnumerable
	{
		private static readonly ColorPresetsManager instance = new ColorPresetsManager();
		/// <summary>
		/// Keyed by preset id and filled only by GetColorPreset.
		/// </summary>
		private Dictionary<int, ColorPreset> cachedColorPresets;

		public static ColorPresetsManager Instance
		{
			get
			{
				return instance;
			}
		}

		public ColorPresetsManager()
		{
		}

		public void Initialize()
		{
			this.cachedColorPresets = new Dictionary<int, ColorPreset>();
		}

		public ColorPreset GetColorPreset(int id)
		{
			if (cachedColorPresets.ContainsKey(id))
			{
				return cachedColorPresets[id];
			}

			// This column order fixes the ordinal indexes read below: 6 is Header, 7 is Border and
			// 8 is ActiveBorder.
			string sql = "select \"id\",\"name\",\"BackgroundLeft\",\"BackgroundRight\",\"ActiveBackgroundLeft\",\"ActiveBackgroundRight\",\"Header\",\"Border\",\"ActiveBorder\",\"HeaderText\",\"ContentText\" from \"ColorPresets\" where \"id\"=" + id + " order by \"id\"";
			IDataReader colorpresets = Database.Instance.CommandQuery(sql);

			ColorPreset result = null;

			// An unknown id returns null and is not cached, so each later request for it queries
			// again.
			if (colorpresets.Read())
			{
				// Header becomes a brush, ActiveBorder a pen 3 wide, and Border a pen of default
				// width; the other columns pass through as plain colors.
				result = new ColorPreset(
					colorpresets.GetInt32(0), 
					colorpresets.GetString(1), 
					new SolidBrush(Color.FromArgb(colorpresets.GetInt32(6))), 
					Color.FromArgb(colorpresets.GetInt32(2)), 
					Color.FromArgb(colorpresets.GetInt32(3)), 
					Color.FromArgb(colorpresets.GetInt32(4)), 
					Color.FromArgb(colorpresets.GetInt32(5)), 
					Color.FromArgb(colorpresets.GetInt32(9)), 
					Color.FromArgb(colorpresets.GetInt32(10)), 
					new Pen(Color.FromArgb(colorpresets.GetInt32(8)), 3), 
					new Pen(Color.FromArgb(colorpresets.GetInt32(7)))
					);

				cachedColorPresets.Add(colorpresets.GetInt32(0), result);
			}

			colorpresets.Dispose();
			colorpresets = null;

			return result;
		}

		public IEnumerator<ColorPreset> GetEnumerator()
		{
			return new ColorPresetsEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private class ColorPresetsEnumerator : IEnumerator<ColorPreset>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Opened by Reset, which the constructor calls, so MoveNext has a reader from the
			/// start; Dispose and the finalizer close it.
			/// </summary>
			private IDataReader colorpresets;
			private ColorPreset current;

			public ColorPreset Current
			{
				get
				{
					return current;
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			public void Dispose()
			{
				if (colorpresets != null)
				{
					colorpresets.Dispose();
					colorpresets = null;
				}

				GC.SuppressFinalize(this);	
			}

			public ColorPresetsEnumerator()
			{
				Reset();
			}

			~ColorPresetsEnumerator()
			{
				Dispose();
			}

			/// <summary>
			/// Disposes any open reader before querying again, so enumeration restarts from the
			/// lowest id.
			/// </summary>
			public void Reset()
			{
				string sql = "select \"id\",\"name\",\"BackgroundLeft\",\"BackgroundRight\",\"ActiveBackgroundLeft\",\"ActiveBackgroundRight\",\"Header\",\"Border\",\"ActiveBorder\",\"HeaderText\",\"ContentText\" from \"ColorPresets\" order by \"id\"";
				if (colorpresets != null)
				{
					colorpresets.Dispose();
				}
				colorpresets = Database.Instance.CommandQuery(sql);
			}

			public bool MoveNext()
			{
				if (colorpresets.Read())
				{
					// Uses the same column mapping as GetColorPreset.
					current = new ColorPreset(
						colorpresets.GetInt32(0),
						colorpresets.GetString(1),
						new SolidBrush(Color.FromArgb(colorpresets.GetInt32(6))),
						Color.FromArgb(colorpresets.GetInt32(2)),
						Color.FromArgb(colorpresets.GetInt32(3)),
						Color.FromArgb(colorpresets.GetInt32(4)),
						Color.FromArgb(colorpresets.GetInt32(5)),
						Color.FromArgb(colorpresets.GetInt32(9)),
						Color.FromArgb(colorpresets.GetInt32(10)),
						new Pen(Color.FromArgb(colorpresets.GetInt32(8)), 3),
						new Pen(Color.FromArgb(colorpresets.GetInt32(7)))
						);
					return true;
				}
				return false;
			}
		}
	}
}
