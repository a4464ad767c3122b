/*
 * Shell counter for one magazine: both setters keep the count within 0 to maxShells and raise an
 * event carrying current and max, even when the value did not change.
 */
using System;
using UnityEngine;

[Serializable]
public class MagazineProperties
{
    [SerializeField]
    int _maxShells = 5;
    /// <summary>
    /// Not serialized, so it starts at 5 whatever _maxShells is, until Reload or a setter runs.
    /// </summary>
    int _currentNbShells = 5;

    public delegate void BulletCountChanged(int currentNbShell, int maxNbShell);
    public event BulletCountChanged bulletCountChanged;
    public event BulletCountChanged maxBulletCountChanged;

    void BulletCountChangedEvent()
    {
        if (bulletCountChanged != null)
        {
            bulletCountChanged(currentNbShells, maxShells);
        }
    }

    void MaxBulletCountChangedEvent()
    {
        if (maxBulletCountChanged != null)
        {
            maxBulletCountChanged(currentNbShells, maxShells);
        }
    }

    #region getter/setter
    public int maxShells
    {
        get
        {
            return _maxShells;
        }
        set
        {
            _maxShells = value;
            // Lowering the max drags the count down: max 5 to 3 with 4 shells leaves 3. Only
            // maxBulletCountChanged is raised here.
            if (_currentNbShells > _maxShells)
            {
                _currentNbShells = _maxShells;
            }
            MaxBulletCountChangedEvent();
        }
    }

    public int currentNbShells
    {
        get
        {
            return _currentNbShells;
        }
        set
        {
            // With max 5, -1 stores 0 and 7 stores 5, so ++ on a full magazine leaves it at 5.
            if (value < 0)
            {
                _currentNbShells = 0;
            }
            else
            {
                _currentNbShells = value > _maxShells ? _maxShells : value;
            }
            BulletCountChangedEvent();
        }
    }
    #endregion

    public bool Empty
    {
        get
        {
            return currentNbShells == 0;
        }
    }

    public void Reload()
    {
        this.currentNbShells = _maxShells;
    }
}
