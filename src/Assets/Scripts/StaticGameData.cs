/*
 * Holds the game's tuning data as static readonly fields: damage ratios, range thresholds, per-map
 * settings, rank levels with their rewards, score factors, reward key strings, achievement
 * thresholds and the war-goody collection templates. Other classes read these values directly.
 * Static fields are initialized in text order, and this matters where one table is built from
 * another, as mapInfoByMapName is built from mapInfos. The warGoodyCollections entries are
 * templates that WarGoodiesManager copies before loading ownership into the copies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class StaticGameData
{
    public static readonly float coverDamageRatio = 0.5f;
    /// <summary>
    /// Read as [row, column], with four rows and five columns, labelled by the comment at the start
    /// of each row and by the header comment. Because a rectangular array cannot be ragged, adding
    /// a damage type needs a value in every row.
    /// </summary>
    public static readonly float[,] damageRatioPerArmorDamageType = {
    //                	 Projectile,	 Explosive, 	Incendiary, 	 Melee, 	Magic
		/*Default*/		{0.2f,			0.5f,		4f,				0.1f,	   1},
		/*No armor*/  	{1f,		 	1f,			1f,				1f,		   1},
		/*Cheap*/     	{0.2f,		 	0.2f,		4f,				4f,		   1},
		/*Heavy*/     	{0.2f,		 	0.5f,		4f,				1f,		   1}
	};

    /// <summary>
    /// Listed by ascending first argument: 120 for short, 180 for long and 100000 for infinity.
    /// </summary>
    public static readonly RangeData[] ranges =
    {
        #region new range tweak
        new RangeData(120,								RangeData.ERange.E_RANGE_SHORT),
        new RangeData(180,								RangeData.ERange.E_RANGE_LONG),
        new RangeData(100000,							RangeData.ERange.E_RANGE_INFINITY)
        #endregion
    };

    /// <summary>
    /// After the map name, the arguments are the xp bonus at first win, whether an air item is
    /// given, which item, and then the values stored as serviceCrossAmount, serviceStarAmount and
    /// soldierMedalAmount. For Map_01 that is 20 xp, no air item, 30, 2000 and 200. Map names must
    /// be unique, because mapInfoByMapName adds each one as a key.
    /// </summary>
    public static readonly MapInfo[] mapInfos =                                                    
    {
        //           map name     Xp Bonus  	Is giving an air item at win?	type of air item given had win     
        new MapInfo("Map_01",     20,   false,	AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL,	30,   2000, 200),		//1
        new MapInfo("Map_02a",     30,   false,  AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL,	40,  	1800, 0),		//2		
        new MapInfo("Map_02b",     40,   false,  AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL,	50,  5000, 100),		//3
        new MapInfo("Map_03a",     50,   true,   AirSupportManager.EDropType.E_DROP_TYPE_CRATE_HEALTH,	60,  2500, 0),		//4
        new MapInfo("Map_03b",		 20,	true,	  AirSupportManager.EDropType.E_DROP_TYPE_CRATE_HEALTH,	50,  5500, 100),		//5
        new MapInfo("Map_04a",		 20,	true,	  AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM,	50,  4000, 400),		//6
        new MapInfo("Map_04b",     30,   true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM,	80,  5000, 400),		//7
        new MapInfo("Map_05a",		 30,   true,	  AirSupportManager.EDropType.E_DROP_TYPE_CRATE_AMMO,	90,   8000, 400),	//8
        new MapInfo("Map_05b",		 40,   true,   AirSupportManager.EDropType.E_DROP_TYPE_CRATE_AMMO,	55,  4000, 200),		//9
        new MapInfo("Map_06a",     40,   true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE,	85,  4500, 200),		//10
        new MapInfo("Map_06b",     50,   true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE,	85,  7500, 250),		//11
        new MapInfo("Map_07a",     50,   true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM,	135,  9000, 300),	//12
        new MapInfo("Map_07b",     60,   true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM,	95,   5500, 500),	//13
        new MapInfo("Map_08a",     60,   true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE,	90,  9500, 100),		//14
        new MapInfo("Map_08b",     70,   true, AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE,	160,  11000, 500),	//15
        new MapInfo("Map_09a",     70,   true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM,	85,  7500, 400),		//16
        new MapInfo("Map_09b",		 80,	true,   AirSupportManager.EDropType.E_DROP_TYPE_CRATE_HEALTH,	110,  10000, 300),	//17
        new MapInfo("Map_09c",     80,   true,   AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL, 	80,  7000, 500),		//18
        new MapInfo("Map_10a",     90,   true,   AirSupportManager.EDropType.E_DROP_TYPE_CRATE_AMMO, 	150,  12000, 500),	//19
        new MapInfo("Map_10b",     90,   true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM, 	180,  15000, 300),	//20
        new MapInfo("Map_10c",     100, true,   AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE, 	220, 16000, 300),	//21

        new MapInfo("Map_Endless01", 10, true, AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL, 250, 10000, 10)  
    };

    /// <summary>
    /// Must stay below mapInfos: static initializers run top to bottom, so above it this would
    /// receive null and the foreach would throw. The result is copied into a new dictionary with
    /// the default string comparer, so lookups by name are case-sensitive.
    /// </summary>
    public static readonly System.Collections.Generic.Dictionary<string, MapInfo> mapInfoByMapName = new System.Collections.Generic.Dictionary<System.String, MapInfo>(InitMapInfoByMapName(mapInfos));

    /// <summary>
    /// Uses Add, so a repeated map name throws ArgumentException inside the static initializer,
    /// which surfaces as a TypeInitializationException on the first use of StaticGameData.
    /// </summary>
    static System.Collections.Generic.Dictionary<string, MapInfo> InitMapInfoByMapName(MapInfo[] tMapInfos)
    {
        System.Collections.Generic.Dictionary<string, MapInfo> lResult = new System.Collections.Generic.Dictionary<string, MapInfo>();
        foreach (MapInfo lMapinfo in tMapInfos)
        {
            lResult.Add(lMapinfo.mapName, lMapinfo);
        }
        return lResult;
    }

    /// <summary>
    /// map info are set statically : because there are mapinfo named like the map, and the information are heterogenous (you have a item reward)
    /// But this permit to make job without the editor
    /// </summary>
    public class MapInfo
    {
        public enum BriefingEnemyState
        {
            E_NONE,		// the icon will be not visisble
            E_RED,
            E_GREEN
        }

        public string mapName;
        public int additionalXpAtFirstWin;

        /// <summary>
        /// These defaults and the true below are always overwritten, because the only constructor
        /// sets every field.
        /// </summary>
        public int serviceCrossAmount = 20;
        public int serviceStarAmount = 20;
        public int soldierMedalAmount = 20;

        public bool GivingAirSupportItem = true;
        public AirSupportManager.EDropType GivenAirSupportItem;

        /// <summary>
        /// The parameter names differ from the fields: serviceCrossNbEnemies goes to
        /// serviceCrossAmount, serviceStarScoreAmount to serviceStarAmount and
        /// soldierMedalBunkerAmount to soldierMedalAmount.
        /// </summary>
        public MapInfo(string name, int xpBonusAtFirstWin, bool givingAirSupportItem, AirSupportManager.EDropType givenAirSupport, int serviceCrossNbEnemies, int serviceStarScoreAmount, int soldierMedalBunkerAmount)
        {
            mapName = name;
            additionalXpAtFirstWin = xpBonusAtFirstWin;
            GivingAirSupportItem = givingAirSupportItem;
            GivenAirSupportItem = givenAirSupport;

            serviceCrossAmount = serviceCrossNbEnemies;
            serviceStarAmount = serviceStarScoreAmount;
            soldierMedalAmount = soldierMedalBunkerAmount;
        }
    }

    /// <summary>
    /// Each level takes a name key, an icon string, an integer and the rewards, given as key and
    /// amount pairs. The integer rises from 20 to 500 over the first nineteen entries, and the last
    /// entry uses -1. The first entry grants nothing, through an empty array. Reward keys are
    /// literals: the AirSupport ones match the airSupport strings below, while the Dollars key
    /// differs from the dollars string, which holds Gift_Coins.
    /// </summary>
    public static readonly ScoreManager.Level[] levels =
    {
        #region maxXp 500
        new ScoreManager.Level("RankName_Level1",	"Icon_Rank01",  20,
            new KeyValuePair<string, int>[0]),
        new ScoreManager.Level("RankName_Level2",	"Icon_Rank11",  30,	
            new [] { new KeyValuePair<string, int>("PowerNapalm", 1)} ),
        new ScoreManager.Level("RankName_Level3",	"Icon_Rank02",  40,
            new [] { new KeyValuePair<string, int>("AirSupportSupplies", 2) } ),
        new ScoreManager.Level("RankName_Level4",	"Icon_Rank12",  50,
            new [] { new KeyValuePair<string, int>("Dollars", 50) } ),
        new ScoreManager.Level("RankName_Level5",	"Icon_Rank03",  70,	
            new [] { new KeyValuePair<string, int>("PowerMachineGun", 1)} ),
        new ScoreManager.Level("RankName_Level6",	"Icon_Rank13",  90,	
            new [] { new KeyValuePair<string, int>("AirSupportFieldRepair", 2) } ),			
        new ScoreManager.Level("RankName_Level7",	"Icon_Rank04", 120,						
            new [] { new KeyValuePair<string, int>("Dollars", 50) } ),
        new ScoreManager.Level("RankName_Level8",	"Icon_Rank14", 150,
            new [] { new KeyValuePair<string, int>("AirSupportIncendiaryBombing", 2) } ),
        new ScoreManager.Level("RankName_Level9",	"Icon_Rank05", 180,
            new [] { new KeyValuePair<string, int>("Dollars", 75) } ),
        new ScoreManager.Level("RankName_Level10",	"Icon_Rank15", 210,
            new [] { new KeyValuePair<string, int>("AirSupportAmmoRecovery", 2) } ),
        new ScoreManager.Level("RankName_Level11",	"Icon_Rank06", 240,
            new [] { new KeyValuePair<string, int>("Dollars", 100) } ),		
        new ScoreManager.Level("RankName_Level12",	"Icon_Rank16", 270,
            new [] { new KeyValuePair<string, int>("AirSupportAreaBombing", 2) } ),
        new ScoreManager.Level("RankName_Level13",	"Icon_Rank07", 300,
            new [] { new KeyValuePair<string, int>("Dollars", 150) } ),
        new ScoreManager.Level("RankName_Level14",	"Icon_Rank17", 330,
            new [] { new KeyValuePair<string, int>("Dollars", 200) } ),
        new ScoreManager.Level("RankName_Level15",	"Icon_Rank08", 360,
            new [] { new KeyValuePair<string, int>("AirSupportSupplies", 1),
                    new KeyValuePair<string, int>("AirSupportFieldRepair", 1),
                    new KeyValuePair<string, int>("AirSupportAmmoRecovery", 1),
                    new KeyValuePair<string, int>("AirSupportIncendiaryBombing", 1),
                    new KeyValuePair<string, int>("AirSupportAreaBombing", 1)} ),
        new ScoreManager.Level("RankName_Level16",	"Icon_Rank18", 390,
            new [] { new KeyValuePair<string, int>("Dollars", 300) } ),
        new ScoreManager.Level("RankName_Level17",	"Icon_Rank09", 420,
            new [] { new KeyValuePair<string, int>("AirSupportSupplies", 2),
                    new KeyValuePair<string, int>("AirSupportFieldRepair", 2),
                    new KeyValuePair<string, int>("AirSupportAmmoRecovery", 2),
                    new KeyValuePair<string, int>("AirSupportIncendiaryBombing", 2),
                    new KeyValuePair<string, int>("AirSupportAreaBombing", 2)} ),
        new ScoreManager.Level("RankName_Level18",	"Icon_Rank19", 450,
            new [] { new KeyValuePair<string, int>("Dollars", 400) } ),
        new ScoreManager.Level("RankName_Level19",	"Icon_Rank10", 500,
            new [] { new KeyValuePair<string, int>("AirSupportSupplies", 3),
                    new KeyValuePair<string, int>("AirSupportFieldRepair", 3),
                    new KeyValuePair<string, int>("AirSupportAmmoRecovery", 3),
                    new KeyValuePair<string, int>("AirSupportIncendiaryBombing", 3),
                    new KeyValuePair<string, int>("AirSupportAreaBombing", 3)		} ),
        new ScoreManager.Level("RankName_Level20",	"Icon_Rank20",  -1,
            new [] { new KeyValuePair<string, int>("Dollars", 500) })

        #endregion
    };


    /// <summary>
    /// convert factor of score to get the xp at the end of the game
    /// </summary>
    public static readonly float scoreToXpFactorEasy = .01f;
    /// <summary>
    /// Only the dollar factor depends on difficulty, .006 on easy against .01 on hard; both xp
    /// factors are .01.
    /// </summary>
    public static readonly float scoreToXpFactorHard = .01f;
    public static readonly float scoreToDollarBonusFactorEasy = .006f;
    public static readonly float scoreToDollarBonusFactorHard = .01f;

    /// <summary>
    /// Using the formula noted on the step line, these values give 4 * 10 + 10 = 50.
    /// </summary>
    public static readonly int formulaConstantForLotteryDollarReward = 10;
    public static readonly int formulaDiceForLotteryDollarReward = 4;
    public static readonly int formulaStepForLotteryDollarReward = 10;		//dice*step+constant

    /// <summary>
    ///  Air Supports
    /// </summary>
    public static readonly string airSupportSupplies = "AirSupportSupplies";
    /// <summary>
    /// These are the same strings as the AirSupport reward keys in levels, so changing one side
    /// means changing the other as well.
    /// </summary>
    public static readonly string airSupportFieldRepair = "AirSupportFieldRepair";
    public static readonly string airSupportAmmoRecovery = "AirSupportAmmoRecovery";
    public static readonly string airSupportAreaBombing = "AirSupportAreaBombing";
    public static readonly string airSupportIncendiaryBombing = "AirSupportIncendiaryBombing";
    public static readonly string dollars = "Gift_Coins";

    public static readonly string smallLottery = "Gift_SmallLottery";
    public static readonly string bigLottery = "Gift_BigLottery";
    
    /// <summary>
    /// War Goodies
    /// </summary>
    public static readonly string warGoodie = "Gift_WarGoodie";

    /// <summary>
    /// Achievements
    /// </summary>
    public static readonly string achievement01map = "Map_02b";
    /// <summary>
    /// This map and achievement01map name maps listed in mapInfos, Map_10c and Map_02b, so renaming
    /// a map there means updating these too.
    /// </summary>
    public static readonly string achievement09map = "Map_10c";
    public static readonly int achievement06money = 200;
    public static readonly int achievement10minutetime = 10;
    /// <summary>
    /// WarGoodiesManager.GiveAWarGoody unlocks achievement 11 once the count of owned items reaches
    /// this value. The collections below hold 20 items in all, so 20 means every item is owned.
    /// </summary>
    public static readonly int achievement11number = 20;
    public static readonly int achievement12number = 21;

    /// <summary>
    /// War Goody itmes
    /// </summary>

    public static readonly int maxNumberOfWarGoodyPerLevel = 3;
    /// <summary>
    /// Weights are relative, not percentages. The collections sum to 16000, 2500, 600 and 150, for
    /// 19250 in all, so Collection4_Item2 starts with odds of 5 in 19250. A weight of 0 here would
    /// make an item count as owned from the start, because Possesed tests for 0. Item and
    /// collection names are UserSettings keys, so a renamed item is read as not owned.
    /// </summary>
    public static readonly WarGoodiesManager.WarGoodyCollection[] warGoodyCollections =
    {
        new WarGoodiesManager.WarGoodyCollection(
            "Collection1",          // Colection name
            
            new WarGoodiesManager.WarGoody(
                "Collection1_Item1",
                10000f),
            new WarGoodiesManager.WarGoody(
                "Collection1_Item2",
                2000f),
            new WarGoodiesManager.WarGoody(
                "Collection1_Item3",
                1200f),
            new WarGoodiesManager.WarGoody(
                "Collection1_Item4",
                2000f),
            new WarGoodiesManager.WarGoody(
                "Collection1_Item5",
                800f)
            ),
        new WarGoodiesManager.WarGoodyCollection(
            "Collection2",
            new WarGoodiesManager.WarGoody(
                "Collection2_Item1",
                1000f),
            new WarGoodiesManager.WarGoody(
                "Collection2_Item2",
                600f),
            new WarGoodiesManager.WarGoody(
                "Collection2_Item3", 
                90f),
            new WarGoodiesManager.WarGoody(
                "Collection2_Item4",
                500f),
            new WarGoodiesManager.WarGoody(
                "Collection2_Item5", 
                310f)
            ),
        new WarGoodiesManager.WarGoodyCollection(
            "Collection3", 
            new WarGoodiesManager.WarGoody(
                "Collection3_Item1",
                100f),
            new WarGoodiesManager.WarGoody(
                "Collection3_Item2", 
                200f),
            new WarGoodiesManager.WarGoody(
                "Collection3_Item3",
                150f),
            new WarGoodiesManager.WarGoody(
                "Collection3_Item4",
                50f),
            new WarGoodiesManager.WarGoody(
                "Collection3_Item5", 
                100f)
            ),
        new WarGoodiesManager.WarGoodyCollection(
            "Collection4",
            new WarGoodiesManager.WarGoody(
                "Collection4_Item1", 
                20f),
            new WarGoodiesManager.WarGoody(
                "Collection4_Item2",
                5f),
            new WarGoodiesManager.WarGoody(
                "Collection4_Item3", 
                75f),
            new WarGoodiesManager.WarGoody(
                "Collection4_Item4",
                40f),
            new WarGoodiesManager.WarGoody(
                "Collection4_Item5", 
                10f)
            )
    };
    }
