using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Syvovo.DebugMenu.PlayerData
{
	/// <summary>
	/// Shows current player prefs data information
	/// </summary>
	public class PlayerDataDebugMenu : AbstractDebugMenuPanel
	{
		[System.Serializable]
		public class DataEntry
		{
			public string Key;
			public DataTypes Type;
		}

		public enum DataTypes
		{
			String,
			JSONString,
			Int,
			Float
		}

		#region INSPECTOR PROPERTIES

		[Header("--- Player Data Configuration ---")]
		
		/// <summary>
		/// List of PlayerPrefs entries to read data from
		/// </summary>
		public List<DataEntry> DataEntries;

		/// <summary>
		/// Spot of text where data will be written
		/// </summary>
		public Text DataText;

		/// <summary>
		/// String format for printing entries.
		/// {0} is key string
		/// {1} is data found
		/// </summary>
		[TextArea(3, 5)]
		public string DataFormat = "{0}:\n{1}";

		/// <summary>
		/// String format when data is not found.
		/// {0} is key string
		/// </summary>
		[TextArea(3, 5)]
		public string DataNotFoundFormat = "{0} has not been found!";

		[TextArea(3, 5)]
		public string DataCleared = "All Player Prefs data has been cleared!";

		#endregion

		public override void Initialize()
		{
			DataText.text = "";
		}

		/// <summary>
		/// Clears up the PlayerPrefs data
		/// </summary>
		public void ClearGameData()
		{
			// Deletes every PlayerPrefs key, not only the ones listed in DataEntries.
			PlayerPrefs.DeleteAll();
			DataText.text = DataCleared;
		}

		/// <summary>
		/// Reads PlayerPrefs data
		/// </summary>
		public void ReadGameData()
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < DataEntries.Count; i++)
			{
				string key = DataEntries[i].Key;

				//Data not found
				if (!PlayerPrefs.HasKey(key))
				{
					// Missing keys still get a line, so every configured entry appears in the
					// output.
					sb.AppendFormat(DataNotFoundFormat, key);
				}
				//Data found
				else
				{
					DataTypes type = DataEntries[i].Type;
					string datastr = ReadDataEntry(key, type);
					// These are string.Format patterns. A placeholder past {1} here, or past {0}
					// in the not-found format, throws FormatException.
					sb.AppendFormat(DataFormat, key, datastr);
				}

				// Puts a blank line between entries.
				sb.Append("\n\n");
			}

			DataText.text = sb.ToString();
		}

		/// <summary>
		/// Reads the PlayerPrefs entry of a data
		/// </summary>
		private string ReadDataEntry(string key, DataTypes type)
		{
			string result = null;

			// Type must match how the key was saved. On a mismatch PlayerPrefs returns the type's
			// default, e.g. 0 for GetInt on a string key.
			switch (type)
			{
				case DataTypes.Float:
					result = PlayerPrefs.GetFloat(key).ToString();
					break;
				case DataTypes.Int:
					result = PlayerPrefs.GetInt(key).ToString();
					break;
				case DataTypes.String:
					result = PlayerPrefs.GetString(key);
					break;
				case DataTypes.JSONString:
					result = new JSONObject(PlayerPrefs.GetString(key)).Print(true);
					break;
				default:
					break;
			}

			// An unhandled type gives null, which AppendFormat prints as empty text.
			return result;
		}
	}
}
