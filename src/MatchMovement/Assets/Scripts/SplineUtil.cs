/*
 * Static helpers that keep an index or a spline position within range. ClampIndex pins an index to
 * the ends of an array, and WrapIndex wraps it around. WrapPosition maps a distance along a spline
 * of length len back into range according to the spline's wrap mode.
 */
using UnityEngine;

public class SplineUtil
{
	public static int ClampIndex(int idx, int len)
	{
		if (idx < 0)
		{
			idx = 0;
		}
		else if (idx > len - 1)
		{
			idx = len - 1;
		}

		return idx;
	}

	public static int WrapIndex(int idx, int len)
	{
		if (idx < 0)
		{
			// The inner % keeps the sign of idx, so len is added before the second % to get a
			// non-negative result: idx -5 with len 4 gives (4 + -1) % 4 = 3.
			idx = (len + idx % len) % len;
		}
		else if (idx >= len - 1)
		{
			idx = idx % len;
		}
		
		return idx;
	}
	
	public static float WrapPosition(BaseSpline.SplineWrapMode wrapmode, float pos, float len)
	{
		switch (wrapmode)
		{
		case BaseSpline.SplineWrapMode.Loop:
			// Adds enough whole lengths to land in [0, len): pos -2.5 with len 1 gives numloops 3
			// and a result of 0.5.
			if (pos < 0.0f)
			{
				int numloops = (int)(-pos/len)+1;
				pos += numloops*len;
			}
			else if (pos >= len)
			{
				int numloops=(int)(pos/len);
				pos -= numloops*len;
			}
			
			break;
		case BaseSpline.SplineWrapMode.PingPong:
			if (pos < 0.0f)
			{
				int numloops = (int)(-pos/len)+1;
				// An odd number of crossings reflects the position: pos -0.3 with len 1 gives
				// numloops 1, so the result is 1 - 0.7 = 0.3.
				if (numloops%2 == 0)
				{
					pos += numloops*len;
				}
				else
				{
					pos = len - (pos + numloops*len);
				}
			}
			else if (pos >= len)
			{
				int numloops=(int)(pos/len);
				if (numloops%2 == 0)
				{
					pos -= numloops*len;
				}
				else
				{
					// pos 1.3 with len 1 gives numloops 1 (odd), so the result is 1 - 0.3 = 0.7,
					// moving back from the end.
					pos = len - (pos - numloops*len);
				}
			}
			
			break;
		case BaseSpline.SplineWrapMode.Repeat:
			if (pos < 0.0f)
			{
				int numloops = (int)(-pos/len)+1;
				pos += numloops*len;
			}
			else if (pos >= len)
			{
				int numloops=(int)(pos/len);
				pos -= numloops*len;
			}
			
			break;
		case BaseSpline.SplineWrapMode.Once:
			// Once clamps to [0, len] and does not wrap. An unmatched mode returns pos unchanged.
			if (pos < 0.0f)
			{
				pos = 0.0f;
			}
			else if (pos > len)
			{
				pos = len;				
			}

			break;
		}
		return pos;
	}
}
