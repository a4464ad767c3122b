using System.Globalization;
using UnityEngine;

public partial class PromoItem
{
	public partial class SpriteInfo
	{
		/// <summary>
		/// Reads one vector of the "OffersMenuSprite" tag: three numbers separated by commas, in the
		/// parentheses Vector3.ToString() writes or without them, e.g. "(12.5, -40, 0)" or "1,1,1".
		/// False when the text is not such a vector.
		/// </summary>
		private static bool Vector3FromString(string text, out Vector3 vector)
		{
			vector = Vector3.zero;
			if (text == null)
			{
				return false;
			}

			string numbers = text.Trim();
			if (numbers.StartsWith("(") && numbers.EndsWith(")"))
			{
				numbers = numbers.Substring(1, numbers.Length - 2);
			}

			string[] parts = numbers.Split(',');
			if (parts.Length != 3)
			{
				return false;
			}

			float[] values = new float[3];
			for (int i = 0; i < 3; i++)
			{
				if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])
					|| float.IsNaN(values[i]) || float.IsInfinity(values[i]))
				{
					return false;
				}
			}

			vector = new Vector3(values[0], values[1], values[2]);
			return true;
		}
	}
}
