/*
 * Base for magazine controllers: holds their shared MagazineProperties and the reload-progress and
 * shell-used events, which subclasses raise through the protected helpers; with no subscribers,
 * raising does nothing.
 */
using System;
using UnityEngine;

public abstract class AbstractMagazine 
{

    public MagazineProperties magazineProperties = new MagazineProperties();

    public delegate void CooldownProgressHandler(float percent);
    public event CooldownProgressHandler CooldownProgress;

    protected void CooldownProgressEvent(float percent)
    {
        if (CooldownProgress != null)
        {
            CooldownProgress(percent);
        }
    }

    public event Action BulletHasBeenUsed;

    protected void BulletHasBeenUsedEvent()
    {
        if (BulletHasBeenUsed != null)
        {
            BulletHasBeenUsed();
        }
    }
}
