/*
 * Holds editor-set ground data. It defines enums for edge types, placement rule kinds and tags,
 * serializable classes for lighting, rules and prefabs, and the component's array of ground types.
 */
using UnityEngine;

public class GroundData : MonoBehaviour
{
    /// <summary>
    /// Values 0 to 9 are implicit, and placeholders fill 10 to 18 so that TransitionMid's explicit
    /// 19 follows on. Unity stores enum fields as integers, so renumbering or reordering entries
    /// changes what saved data refers to.
    /// </summary>
    public enum e_edgeType
    {
        Alpine = 0,
        Desert,
        Ice,
        Mech,
        Medieval,
        Beach,
        Military,
        City,
        Cave,
        ToyTown,

        EdgeType10_DO_NOT_USE,
        EdgeType11_DO_NOT_USE,
        EdgeType12_DO_NOT_USE,
        EdgeType13_DO_NOT_USE,
        EdgeType14_DO_NOT_USE,
        EdgeType15_DO_NOT_USE,
        EdgeType16_DO_NOT_USE,
        EdgeType17_DO_NOT_USE,
        EdgeType18_DO_NOT_USE,

        TransitionMid = 19,

        AlpineForest1 = 20,
        AlpineForest2 = 21,
        AlpineForest3 = 22,

        DesertPaths = 23,
        DesertFences1 = 24,
        DesertFences2 = 25,

        IceMaze = 26,

        MechMaze = 27,
        MechDoors1 = 28,
        MechDoors2 = 29,

        MilitaryBaseMaze = 30,

        MedievalMaze = 31,

        EdgeType32_SPARE = 32,
        EdgeType33_SPARE = 33,
        EdgeType34_SPARE = 34,
        EdgeType35_SPARE = 35,

        EdgeType_UNDEFINED = 9999999,
    }

    public enum e_groundRuleType
    {
        /// <summary>
        /// Numbers are explicit, and the deprecated entry keeps its slot so that values 5 and up
        /// stay unchanged.
        /// </summary>
        LessThanZDistanceFromStart = 0,
        MoreThanZDistanceFromStart = 1,
        NextGroundTypeIsNotLoaded = 2,
        GroundTypeIsNotLoaded = 3,
        DEPRECATED_ShouldNotSpawnCharacters = 4,
        LessThanZDistanceFromTag = 5,
        MoreThanZDistanceFromTag = 6,
        ShouldNotSpawnDropOffStation = 7,
        GroundTypeIsNotUnlocked = 8,
        TagHasNotYetAppeared = 9,
        TagHasAppeared = 10,
        LessThanPassengersPickedUpSoFar = 11,
        MoreThanPassengersPickedUpSoFar = 12,
    }

    public enum e_groundTag
    {
        /// <summary>
        /// Tags come in two ranges, 0 to 12 and 100 to 106.
        /// </summary>
        T0_DropOffStation = 0,
        T1_Balloon = 1,
        T2_Clouds = 2,
        T3_MajorTransition = 3,
        T4_MinorTransition = 4,
        T5_MazeStart = 5,
        T6_MazeEnd = 6,
        T7_MechDoorsTutorial = 7,
        T8_CrossingOrBarge = 8,
        T9_IndividualDesertFence = 9,
        T10_MedievalSideTunnel = 10,
        T11_MedievalCrossSection = 11,
        T12_MilitaryFences = 12,

        T100_AlpineExit = 100,
        T101_DesertExit = 101,
        T102_IceExit = 102,
        T103_MechExit = 103,
        T104_MedievalExit = 104,
        T105_BeachExit = 105,
        T106_MilitaryExit = 106,
    }

    [System.Serializable]
    public class LightSettings
    {
        public Color ambientColor;
	    /// <summary>
	    /// Range attributes only bound the inspector sliders; values set from code are not clamped.
	    /// </summary>
	    [Range(0, 8)] public float ambientIntensity;

        public Color lightColor;
        [Range(0, 8)] public float lightIntensity;
	    [Range(0, 1)] public float shadowStrength;
    }

    [System.Serializable]
    public class GroundRule
    {
        public e_groundRuleType ruleType;
        public float ruleParam = 0;
        public int otherPrefabNum = 0;
        public float probabilityScale;
    }

    [System.Serializable]
    public class GroundPrefab
    {
        public GameObject prefab;
        public bool enabled;
        public bool isFunnel = false;
        public e_groundTag[] tags;
        public e_edgeType startEdgeType;
        public e_edgeType endEdgeType;
        public float probability;
        public float minZfirst = 0;
        public float minZbetween = 0;

        public GroundRule[] groundRules;

        public bool expandInEditor = false;
    }


    [System.Serializable]
    public struct GroundType
    {
        public string editorLabel;
        public string nameKey;
        public Sprite sprite;
        public Sprite sprite_outline;
        public string assetBundleName;
        public string dataPrefabPath;
        public LightSettings normalLightSettings;
        public int unlockID;
        public int unlockCost;
        public bool enabled;
    }

    public GroundType[] groundTypes;
}
