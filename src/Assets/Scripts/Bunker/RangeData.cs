using UnityEngine;

/// <summary>
/// Used to describe a range. This basically has a range with a name and a distance.
/// This is mostly used in order to create anything that has to be at a given distance from the source.
/// </summary>
public class RangeData {

    /// <summary>
    /// Allows to choose one of the fire range of the bunker.
    /// </summary>
    public enum ERange
    {
        /// <summary>
        /// Values are used as indices into StaticGameData.ranges, so their order must match that
        /// array.
        /// </summary>
        E_RANGE_SHORT = 0,
        E_RANGE_LONG,
        E_RANGE_INFINITY
    }

    public RangeData(float distance, ERange eRange)
    {
        _rangeDistance = distance;
        _eRange = eRange;
    }

    #region private fields

    /// <summary>
    /// These defaults are always overwritten by the only constructor.
    /// </summary>
    ERange _eRange = ERange.E_RANGE_INFINITY;

    float _rangeDistance = 100f;
    #endregion

    #region Public Methods

    public float RangeDistance
    {
        get
        {
            return _rangeDistance;
        }
    }
    public ERange Range
    {
        get
        {
            return _eRange;
        }
    }

    #endregion
}
