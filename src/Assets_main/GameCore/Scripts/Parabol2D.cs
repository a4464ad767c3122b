using UnityEngine;

public class Parabol2D : Abstract2DFunction
{

	float getFirstRoot(float hb)
	{
		return (1.0f - Mathf.Sqrt(1.0f - hb)) * 0.5f;
	}

	//note : this function is not optimised, and is not supossed to be used as such. it's goal is only to be
	//written like in the theorie.
	float GetY(float x)
		{//f(x) = ax^2 + bx + c  --> ici a = -4, b = 4, c = 0.
			// Roots at x = 0 and x = 1, peak of 1 at x = 0.5: f(0.5) = -4 * 0.5 * -0.5 = 1.
			return - 4 * x * (x - 1);
		}
		
	public override Vector2 Get2DPosition(float x)
	{

		return new Vector2(x, GetY(x));
	}
	
	public override Vector3 InitForProjectile(Vector3 vFrom, Vector3 vAim, params float[] argsControl)
	{
		float hb = argsControl[0];

		float height = vFrom.y + hb - vAim.y;
		// Start height relative to the target, as a fraction of the apex height. Equal start and
		// target heights give 0, hence xCrossLine 0.
		float hbStretch = ( vFrom.y - vAim.y ) / height;
		float xCrossLine;
		if (hbStretch <= -1.0f)
		{
			//when we shoot unter the barrier level, the start point is clamped.
			height = vAim.y - vFrom.y;
			hbStretch = -1.0f;
			xCrossLine = -0.5f;
		}
		else
		{
			//note : damn those specific cases !
			//Mathf.Sqrt(1.0f + hbStretch) - 1	doesn't work if hbStretch = -1.0f...
			xCrossLine = (Mathf.Sqrt(1.0f + hbStretch) - 1.0f) * 0.5f;
		}


		Vector3 vBeforeVant = vFrom;
		vBeforeVant.y = vAim.y;


		// The target sits at x = 1, so the unit width is the ground distance over (1 -
		// xCrossLine); e.g. distance 6 with xCrossLine -0.5 gives 4.
		float trueWidth = (vAim-vBeforeVant).magnitude / (1.0f - xCrossLine);
		transform.position = vBeforeVant;
		transform.LookAt( vAim );

		// Moves the origin so that local x = xCrossLine lands exactly on the start point.
		transform.position = vBeforeVant - transform.forward * (xCrossLine * trueWidth);

		transform.localScale = new Vector3(1.0f, height, trueWidth);
		// The first component is the start parameter on the unit curve.
		return new Vector3(xCrossLine, 1, 1.5f);
	}
}
