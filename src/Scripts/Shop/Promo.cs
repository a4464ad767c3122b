/*
 * Builds promotions from text and attaches them to shop entries. CreatePromo first turns the date
 * expression into a PromoPeriod, then picks a promo subclass from the type expression, then
 * resolves the comma-separated entry names through Shop.Instance. ActivatePromoIfNecessary checks
 * the period against the local clock and, when it matches, hands the promo to each entry: price
 * promos go to the entry's virtual-money buying side, quantity promos to its QuantityPromo slot.
 * Parsing failures are logged through Debug and reported by returning null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Valbezo
{
    #region Abtract Promo
    /// <summary>
    /// One of five kinds of period; only the fields used by its kind are filled, and instances come
    /// only from CreatePromoPeriod because the constructor is private.
    /// </summary>
    public class PromoPeriod
    {
        #region To filter dates

        private enum EPromoPeriodType
        {
            E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_WEEK,
            E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_MONTH,
            E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_YEAR,
            E_PROMO_PERIOD_TYPE_DAY,
            E_PROMO_PERIOD_TYPE_PERIOD
        };

        /// <summary>
        /// Selects which of the fields below NowInPeriod reads.
        /// </summary>
        private EPromoPeriodType _ePromoPeriodType;
        private DayOfWeek _recurringDayOfWeek;
        private int _recurringDayOfMonth;
        private int _recurringMonthOfYear;
        private DateTime _startDate;
        /// <summary>
        /// Used only by the range kind, and stored as midnight of the day after the written end
        /// day.
        /// </summary>
        private DateTime _endDate;
        private PromoPeriod() {}

        #endregion

        #region To create a PromoPeriod from a date string expression

        // Day of week format : Recurring:[Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday]
        // Day of month format : Recurring:XX
        // Day of month and month of year format : Recurring:XX/YY
        // Base date format : xx/yy/zzzz
        // Base date with end date format : xx/yy/zzzz:uu/oo/vvvv
        private static string _sDayOfWeekRegex = "(?<dayOfWeek>Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday)";
        private static string _sDayOfMonthRegex = "(?<dayOfMonth>[0-9]+)";
        private static string _sMonthOfYearRegex = "(/(?<monthOfYear>[0-9]+))";
        /// <summary>
        /// Matches "Recurring:" followed either by an English weekday name or by a day number with
        /// an optional "/month" part.
        /// </summary>
        private static string _sRecurringRegex = "(?<recurring>Recurring:(" + _sDayOfWeekRegex + "|" + _sDayOfMonthRegex + _sMonthOfYearRegex + "?" + "))";
        private static string _sStartDayRegex = "(?<startDay>(?<startDayDay>[0-9]+)/(?<startDayMonth>[0-9]+)/(?<startDayYear>[0-9]+))";
        private static string _sEndDayRegex = "(?<endDay>:(?<endDayDay>[0-9]+)/(?<endDayMonth>[0-9]+)/(?<endDayYear>[0-9]+))";
        /// <summary>
        /// Anchored at both ends, so the whole string must be either a recurring expression or a
        /// day/month/year date with an optional ":day/month/year" end date.
        /// </summary>
        private static Regex _dateExpression = new Regex("^(" + _sRecurringRegex + "|(" + _sStartDayRegex + _sEndDayRegex + "?" + "))$");

        /// <summary>
        /// Returns null after logging whenever the text does not match or names a date that does
        /// not exist.
        /// </summary>
        public static PromoPeriod CreatePromoPeriod(string unParsedDate)
        {
            Match regexMatches = _dateExpression.Match(unParsedDate);

            if(!regexMatches.Success)
            {
                Debug.LogError("[Shop] Unable to properly parse date " + unParsedDate);
                return null;
            }

            PromoPeriod promoPeriod = new PromoPeriod();
            if(regexMatches.Groups["recurring"].Success)
            {
                if(regexMatches.Groups["dayOfWeek"].Success)
                {
                    string strDayOfWeek = regexMatches.Groups["dayOfWeek"].Value;
                    promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_WEEK;
                    // The regex already restricts the name to these seven words, so the final else
                    // is reached only if the two lists ever differ.
                    if(strDayOfWeek == "Monday")
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Monday;
                    else if(strDayOfWeek == "Tuesday")
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Tuesday;
                    else if(strDayOfWeek == "Wednesday")
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Wednesday;
                    else if(strDayOfWeek == "Thursday")
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Thursday;
                    else if(strDayOfWeek == "Friday")
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Friday;
                    else if(strDayOfWeek == "Saturday")
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Saturday;
                    else if(strDayOfWeek == "Sunday")
                        promoPeriod._recurringDayOfWeek = DayOfWeek.Sunday;
                    else
                    {
                        Debug.LogError("[Shop] Should not happen : Unknown day of week : " + strDayOfWeek);
                        return null;
                    }
                }
                else if(regexMatches.Groups["dayOfMonth"].Success)
                {
                    promoPeriod._recurringDayOfMonth = int.Parse(regexMatches.Groups["dayOfMonth"].Value);
                    if(regexMatches.Groups["monthOfYear"].Success)
                    {
                        promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_YEAR;
                        promoPeriod._recurringMonthOfYear = int.Parse(regexMatches.Groups["monthOfYear"].Value);
                        // A bad month or day only logs a warning and the period is still returned;
                        // it then never matches, since no real date has that month or day. The
                        // check uses 2012, a leap year, so day 29 of month 2 is accepted.
                        if(promoPeriod._recurringMonthOfYear > 12 || promoPeriod._recurringMonthOfYear <= 0)
                            Debug.LogWarning("[Shop] Month " + promoPeriod._recurringMonthOfYear + " does not exist...");
                        else if(promoPeriod._recurringDayOfMonth <= 0 || promoPeriod._recurringDayOfMonth > DateTime.DaysInMonth(2012, promoPeriod._recurringMonthOfYear))
                            Debug.LogWarning("[Shop] Day " + promoPeriod._recurringDayOfMonth + " does not exist in the month " + promoPeriod._recurringMonthOfYear);
                    }
                    else
                    {
                        promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_MONTH;
                        // Values above 31 are only warned about; day 31 matches only in months
                        // that have 31 days.
                        if(promoPeriod._recurringDayOfMonth <= 0 || promoPeriod._recurringDayOfMonth > 31)
                            Debug.LogWarning("[Shop] Day " + promoPeriod._recurringDayOfMonth + " does not exist.");
                    }
                }
                else
                {
                    Debug.LogError("[Shop] Should not happen : Recurring but neither day of week nor day of month.");
                    return null;
                }
            }
            else if(regexMatches.Groups["startDay"].Success && regexMatches.Groups["startDayDay"].Success && regexMatches.Groups["startDayMonth"].Success && regexMatches.Groups["startDayYear"].Success)
            {
                int startDayDay = int.Parse(regexMatches.Groups["startDayDay"].Value);
                int startDayMonth = int.Parse(regexMatches.Groups["startDayMonth"].Value);
                int startDayYear = int.Parse(regexMatches.Groups["startDayYear"].Value);

                // The DateTime constructor throws for impossible dates such as day 31 of month 4,
                // which is turned into a logged null result here.
                try
                {
                    promoPeriod._startDate = new DateTime(startDayYear, startDayMonth, startDayDay);
                }
                catch (Exception)
                {
                    Debug.LogError("[Shop] The date " + startDayDay + "/" + startDayMonth + "/" + startDayYear + " does not exist!");
                    return null;
                }

                if(regexMatches.Groups["endDay"].Success && regexMatches.Groups["endDayDay"].Success && regexMatches.Groups["endDayMonth"].Success && regexMatches.Groups["endDayYear"].Success)
                {
                    promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_PERIOD;
                    int endDayDay = int.Parse(regexMatches.Groups["endDayDay"].Value);
                    int endDayMonth = int.Parse(regexMatches.Groups["endDayMonth"].Value);
                    int endDayYear = int.Parse(regexMatches.Groups["endDayYear"].Value);

                    try
                    {
                        promoPeriod._endDate = new DateTime(endDayYear, endDayMonth, endDayDay);
                        // NowInPeriod compares with <=, so moving the end to midnight after the
                        // end day makes every moment of that day count.
                        promoPeriod._endDate = promoPeriod._endDate.AddDays(1);
                    }
                    catch (Exception)
                    {
                        Debug.LogError("[Shop] The date " + endDayDay + "/" + endDayMonth + "/" + endDayYear + " does not exist!");
                        return null;
                    }
                }
                else
                {
                    // Without an end date the period covers one calendar day.
                    promoPeriod._ePromoPeriodType = EPromoPeriodType.E_PROMO_PERIOD_TYPE_DAY;
                }
            }
            else
            {
                Debug.LogError("[Shop] Should not happen : neither start day nor recurring!");
                return null;
            }

            return promoPeriod;
        }
        #endregion

        /// <summary>
        /// Uses DateTime.Now, the device's local time, so results follow the device clock and time
        /// zone.
        /// </summary>
        public bool NowInPeriod()
        {
            DateTime now = DateTime.Now;
            switch (_ePromoPeriodType)
            {
                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_DAY:
                    // Day, month and year are compared one by one so the time of day does not
                    // matter.
                    return _startDate.Day == now.Day && _startDate.Month == now.Month && _startDate.Year == now.Year;
                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_PERIOD:
                    // The start is midnight of the start day, so the whole start day is included.
                    return _startDate <= now && now <= _endDate;
                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_WEEK:
                    return _recurringDayOfWeek == now.DayOfWeek;
                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_MONTH:
                    return _recurringDayOfMonth == now.Day;
                case EPromoPeriodType.E_PROMO_PERIOD_TYPE_RECURRING_DAY_OF_YEAR:
                    return _recurringDayOfMonth == now.Day && _recurringMonthOfYear == now.Month;
            }
            // Reached only if the type holds a value outside the five handled cases.
            Debug.LogError("[Shop] Unknown date comparisson operation!");
            return false;
        }
    }

    /// <summary>
    /// Base of every promo: holds the activation period, the target entries and the raw strings
    /// used by ToString. Subclasses decide what ApplyPromo transforms (a price or a quantity) and
    /// where SetPromo stores the promo on an entry.
    /// </summary>
    public abstract class AbstractPromo
    {
        private PromoPeriod _activationPeriod;

        public AbstractPromo(PromoPeriod activationPeriod)
        {
            _activationPeriod = activationPeriod;
        }

        public abstract int ApplyPromo(int baseValue);
        public abstract void SetPromo(ShopEntry item);

        private List<ShopEntry> _items = new List<ShopEntry>();
        private string _unparsedType = string.Empty;
        private string _unparsedDate = string.Empty;

        #region To create a Promo based on a type expression
        // XXXX : Number of points unit.
        // YY% : Percentage.
        // 2For1 : Two for one promo.
        private static Regex _promoTypeExpression = new Regex("^((?<twoForOne>2For1$)|(?<baseNumber>[0-9]+$)|((?<percentageNumber>[0-9]+(\\.[0-9]+)?)\\%$))");

        public static AbstractPromo CreatePromo(string type, string datePeriod, string itemIds)
        {
            // The date is parsed before the type, so a bad date fails without examining the type.
            PromoPeriod promoPeriod = PromoPeriod.CreatePromoPeriod(datePeriod);

            if(promoPeriod == null)
            {
                Debug.LogError("[Shop] Unable to properly parse the promo date : " + datePeriod);
                return null;
            }

            AbstractPromo promo = null;
            Match regexMatches = _promoTypeExpression.Match(type);

            if(!regexMatches.Success)
            {
                Debug.LogError("[Shop] Unable to properly parse the promo type : " + type);
                return null;
            }

            float percentage;
            int basePoints;
            // The percentage is parsed with the invariant culture so "12.5" reads the same on any
            // device locale; the plain number uses the current culture.
            if(regexMatches.Groups["twoForOne"].Success)
                promo = new TwoForOneQuantityPromo(promoPeriod);
            else if(regexMatches.Groups["percentageNumber"].Success && float.TryParse(regexMatches.Groups["percentageNumber"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out percentage))
                promo = new PercentagePricePromo(promoPeriod, percentage);
            else if(regexMatches.Groups["baseNumber"].Success && int.TryParse(regexMatches.Groups["baseNumber"].Value, out basePoints))
                promo = new ReplacingPricePromo(promoPeriod, basePoints);
            else
            {
                Debug.LogError("[Shop] Unable to properly parse the promo type " + type);
                return null;
            }

            // The raw strings are kept only for ToString output in log messages.
            promo._unparsedDate = datePeriod;
            promo._unparsedType = type;
            // Entries are added after the promo is built; names the shop does not know only log an
            // error and the promo is still returned with the rest.
            promo.AddItems(itemIds);
            return promo;
        }
        #endregion

        #region To fill the item list on which there is a promo
        private void AddItems(string unparsedItemNames)
        {
            // Names are used exactly as split, so a space after a comma becomes part of the
            // looked-up name.
            string[] itemNames = unparsedItemNames.Split(',');
            foreach (string itemName in itemNames)
            {
                if(!AddItem(itemName))
                {
                    Debug.LogError("[Shop] A Promo can't be applied on the specified item : " + itemName);
                }
            }
        }

        private bool AddItem(string itemName)
        {
            ShopEntry shopEntry = Shop.Instance.GetShopEntry(itemName);
            if (shopEntry != null)
            {
                _items.Add(shopEntry);
                return true;
            }
            return false;
        }
        #endregion

        #region To activate / deactivate a promo when time come
        /// <summary>
        /// Returns whether the period currently holds; when it does, SetPromo overwrites each
        /// target entry's slot, and a repeated call finds the slot filled and logs the replacement
        /// warning again.
        /// </summary>
        public bool ActivatePromoIfNecessary()
        {
            if(_activationPeriod != null && _activationPeriod.NowInPeriod())
            {
                foreach (ShopEntry item in _items)
                    SetPromo(item);
                return true;
            }
            return false;
        }
        #endregion

        #region ToString
        /// <summary>
        /// Builds the entry list for ToString, e.g. "{A,B,}" with a trailing comma.
        /// </summary>
        private string Items
        {
            get
            {
                string strItems = "{";
                foreach (ShopEntry item in _items)
                    strItems += item.Name + ",";
                strItems += "}";
                return strItems;
            }
        }

        public override string ToString()
        {
            return "Promo " + _unparsedType + " on " + _unparsedDate + " on items " + Items;
        }
        #endregion
    }
    #endregion

    #region Price Promo
    /// <summary>
    /// Stores the promo on the entry's virtual-money buying side; entries without that side are
    /// skipped with an error, and an existing price promo is replaced, so the last one attached
    /// wins.
    /// </summary>
    public abstract class PricePromo : AbstractPromo
    {
        public PricePromo(PromoPeriod activationPeriod) : base (activationPeriod) {}

        public override void SetPromo(ShopEntry item)
        {
            IShopEntryBuyableWithVirtualMoney buyableItem = item.EntryAsBuyableWithVirtualMoney;
            if (buyableItem == null)
            {
                Debug.LogError("[Promo] Attempting to apply a price promo on a non-buyable with money item named \"" + item.Name + "\"!");
                return;
            }

            if (buyableItem.Promo != null)
                Debug.LogWarning("[Shop] There is already a price promo on the item " + item.Name + " : " + buyableItem.Promo + ". Replacing it by " + this);

            buyableItem.Promo = this;
        }
    }

    public class ReplacingPricePromo : PricePromo
    {
        private int _replacingPrice;

        public ReplacingPricePromo(PromoPeriod activationPeriod, int replacingPrice) : base(activationPeriod)
        {
            _replacingPrice = replacingPrice;
        }

        /// <summary>
        /// The base price is ignored; the configured price is returned as is.
        /// </summary>
        public override int ApplyPromo(int basePrice)
        {
            return _replacingPrice;
        }
    }

    public class PercentagePricePromo : PricePromo
    {
        private float _percentage;

        public PercentagePricePromo(PromoPeriod activationPeriod, float percentage) : base(activationPeriod)
        {
            _percentage = percentage;
        }

        /// <summary>
        /// Share of the base price that is kept; ReductionPercentage is the share removed, so 80
        /// here gives 20 there.
        /// </summary>
        public float Percentage
        {
            get
            {
                return _percentage;
            }
        }

        public float ReductionPercentage
        {
            get
            {
                return 100.0f - _percentage;
            }
        }

        public override int ApplyPromo(int basePrice)
        {
            // Computed in float then truncated toward zero: a base price of 199 at 80% gives
            // 159.2, returned as 159.
            return (int)(basePrice * _percentage / 100.0f);
        }
    }
    #endregion

    #region Quantity Promo
    public abstract class QuantityPromo : AbstractPromo
    {
        public QuantityPromo(PromoPeriod activationPeriod) : base(activationPeriod) {}

        /// <summary>
        /// Any entry accepts a quantity promo; an existing one is replaced after a warning.
        /// </summary>
        public override void SetPromo(ShopEntry item)
        {
            if (item.QuantityPromo != null)
                Debug.LogWarning("[Shop] There is already a quantity promo on the item " + item.Name + " : " + item.QuantityPromo + ". Replacing it by " + this);

            item.QuantityPromo = this;
        }
    }

    public class TwoForOneQuantityPromo : QuantityPromo
    {
        public TwoForOneQuantityPromo(PromoPeriod activationPeriod) : base(activationPeriod) {}

        /// <summary>
        /// Doubles the quantity received, so buying 3 yields 6.
        /// </summary>
        public override int ApplyPromo(int baseQuantity)
        {
            return baseQuantity * 2;
        }
    }
    #endregion
}
