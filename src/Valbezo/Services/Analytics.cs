/*
 * Writes each analytics event, with its parameters, as one debug log line; Instance is created on
 * first use.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for the analytics service (Flurry): events are logged here, never sent.
	public class Analytics
	{
		private static Analytics _instance = null;

		public static Analytics instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Analytics();
				}
				return _instance;
			}
		}

		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			StringBuilder line = new StringBuilder("[Analytics] ");
			line.Append(eventName);
			// Null or empty parameters add no braces; otherwise the pairs follow dictionary order,
			// e.g. "[Analytics] win {level=3, stars=2} (not sent)".
			if (parameters != null && parameters.Count > 0)
			{
				line.Append(" {");
				bool first = true;
				foreach (KeyValuePair<string, string> parameter in parameters)
				{
					if (!first)
					{
						line.Append(", ");
					}
					line.Append(parameter.Key).Append('=').Append(parameter.Value);
					first = false;
				}
				line.Append('}');
			}
			line.Append(" (not sent)");
			Debug.Log(line.ToString());
		}
	}
}
