/*
 * Holds instruction and feedback keys for minigames as public static strings, grouped by minigame
 * code. Each value is spelled exactly like its field name. Callers use a field instead of typing
 * the key, so a mistyped name fails at compile time rather than producing a wrong key. Generic
 * minigames use MG codes and relationship minigames use RMG codes. Most codes have only an
 * Introduction key, while MG1000, MG3000, MG3010 and MG22000 have several.
 */
using UnityEngine;

/// <summary>
/// Helper class that groups all the dialog essentially there is just a string property here, 
/// you would normally want these value settings somewhere else, like on the minigame itself, 
/// but this can be a comfort solution to help fix getting the right translation in the game.
/// </summary>
public static class MinigameInstructionHelper
{
    #region Generic Minigames

    //------------ MG1000

    public static string MG1000_Introduction = "MG1000_Introduction";
    /// <summary>
    /// Besides the general MG1000 introduction, there are three variants whose names combine two of
    /// SOUND, OBJECT and NUM. Each value matches its name character for character, like every other
    /// entry here.
    /// </summary>
    public static string MG1000_SOUND_OBJECT_Introduction = "MG1000_SOUND_OBJECT_Introduction";
    public static string MG1000_SOUND_NUM_Introduction = "MG1000_SOUND_NUM_Introduction";
    public static string MG1000_OBJECT_NUM_Introduction = "MG1000_OBJECT_NUM_Introduction";

    //------------ MG3000

    //City Blocks Colors
    public static string MG3000_Step1_Introduction1 = "MG3000_Step1_Introduction1";
    /// <summary>
    /// Introduction1 and Introduction2 are separate keys, and the numeric suffix is part of the key
    /// itself, so text split across both needs each one requested.
    /// </summary>
    public static string MG3000_Step1_Introduction2 = "MG3000_Step1_Introduction2";
    /// <summary>
    /// MG3000_More carries no step number, unlike the step-prefixed keys around it.
    /// </summary>
    public static string MG3000_More = "MG3000_More";
    /// <summary>
    /// Step 1 of MG3000 has a single instruction key, and its introductions are split in two.
    /// </summary>
    public static string MG3000_Step1_Instruction1 = "MG3000_Step1_Instruction1";
    /// <summary>
    /// This is the only feedback key in the class; MG3010 and the other codes define none.
    /// </summary>
    public static string MG3000_Feedback_Correct = "MG3000_Feedback_Correct";

    //City Blocks Shapes
    public static string MG3000_Step2_Introduction1 = "MG3000_Step2_Introduction1";
    /// <summary>
    /// Step 2 repeats step 1's pattern of two introductions and one instruction, without an extra
    /// unnumbered key.
    /// </summary>
    public static string MG3000_Step2_Introduction2 = "MG3000_Step2_Introduction2";
    public static string MG3000_Step2_Instruction1 = "MG3000_Step2_Instruction1";


    //------------ MG3010

    //City Blocks Colors
    public static string MG3010_Step1_Introduction1 = "MG3010_Step1_Introduction1";
    /// <summary>
    /// MG3010 uses the same layout as MG3000 under the same City Blocks headings, with its own
    /// prefix on every key.
    /// </summary>
    public static string MG3010_Step1_Introduction2 = "MG3010_Step1_Introduction2";
    /// <summary>
    /// Like MG3000_More, MG3010_ToJoy has no step number in its name.
    /// </summary>
    public static string MG3010_ToJoy = "MG3010_ToJoy";
    public static string MG3010_Step1_Instruction1 = "MG3010_Step1_Instruction1";

    //City Blocks Shapes
    public static string MG3010_Step2_Introduction1 = "MG3010_Step2_Introduction1";
    /// <summary>
    /// These are the MG3010 step 2 keys; none of their values are shared with MG3000, because the
    /// prefix differs.
    /// </summary>
    public static string MG3010_Step2_Introduction2 = "MG3010_Step2_Introduction2";
    public static string MG3010_Step2_Instruction1 = "MG3010_Step2_Instruction1";

    //------------ MG11000
    public static string MG11000_Introduction = "MG11000_Introduction";
    //------------ MG11010
    public static string MG11010_Introduction = "MG11010_Introduction";

    //------------ MG11040
    public static string MG11040_Introduction = "MG11040_Introduction";
    //------------ MG11050
    public static string MG11050_Introduction = "MG11050_Introduction";

    //------------ MG15000
    public static string MG15000_Introduction = "MG15000_Introduction";
    //------------ MG15010
    public static string MG15010_Introduction = "MG15010_Introduction";
    //------------ MG15020
    public static string MG15020_Introduction = "MG15020_Introduction";
    //------------ MG15030
    public static string MG15030_Introduction = "MG15030_Introduction";

    //------------ MG16000
    public static string MG16000_Introduction = "MG16000_Introduction";

    //------------ MG22000
    public static string MG22000_Introduction = "MG22000_Introduction";
    /// <summary>
    /// MG22000 instruction keys start at 3; no instruction 1 or 2 is defined in this class.
    /// </summary>
    public static string MG22000_Instruction_3 = "MG22000_Instruction_3";
    public static string MG22000_Instruction_4 = "MG22000_Instruction_4";
    /// <summary>
    /// Instruction 5 is the last numbered MG22000 key, and MG22010 to MG22030 have introductions
    /// only.
    /// </summary>
    public static string MG22000_Instruction_5 = "MG22000_Instruction_5";
    //------------ MG22010
    public static string MG22010_Introduction = "MG22010_Introduction";
    //------------ MG22020
    public static string MG22020_Introduction = "MG22020_Introduction";
    //------------ MG22030
    public static string MG22030_Introduction = "MG22030_Introduction";

    #endregion

    #region Relationship Minigames

    //------------ RMG31
    public static string RMG31_Introduction = "RMG31_Introduction";

    //------------ RMG35
    public static string RMG35_Introduction = "RMG35_Introduction";

    //------------ RMG40
    public static string RMG40_Introduction = "RMG40_Introduction";

    //------------ RMG110
    public static string RMG110_Introduction = "RMG110_Introduction";
    //------------ RMG111
    public static string RMG111_Introduction = "RMG111_Introduction";

    //------------ RMG220
    public static string RMG220_Introduction = "RMG220_Introduction";

    //------------ RMG230
    public static string RMG230_Introduction = "RMG230_Introduction";

    //------------ RMG280
    public static string RMG280_Introduction = "RMG280_Introduction";

    //------------ RMG380
    public static string RMG380_Introduction = "RMG380_Introduction";

    //------------ RMG390
    public static string RMG390_Introduction = "RMG390_Introduction";

    //------------ RMG440
    public static string RMG440_Introduction = "RMG440_Introduction";

    //------------ RMG460
    public static string RMG460_Introduction = "RMG460_Introduction";


    //------------ RMG500
    public static string RMG500_Introduction = "RMG500_Introduction";

    //------------ RMG512
    public static string RMG512_Introduction = "RMG512_Introduction";

    //------------ RMG513
    public static string RMG513_Introduction = "RMG513_Introduction";

    //------------ RMG514
    public static string RMG514_Introduction = "RMG514_Introduction";

    //------------ RMG515
    public static string RMG515_Introduction = "RMG515_Introduction";

    //------------ RMG516
    public static string RMG516_Introduction = "RMG516_Introduction";

    //------------ RMG517
    public static string RMG517_Introduction = "RMG517_Introduction";

    //------------ RMG518
    public static string RMG518_Introduction = "RMG518_Introduction";

    //------------ RMG519
    public static string RMG519_Introduction = "RMG519_Introduction";

    //------------ RMG520
    public static string RMG520_Introduction = "RMG520_Introduction";

    //------------ RMG521
    public static string RMG521_Introduction = "RMG521_Introduction";

    //------------ RMG522
    public static string RMG522_Introduction = "RMG522_Introduction";

    //------------ RMG523
    public static string RMG523_Introduction = "RMG523_Introduction";

    //------------ RMG524
    public static string RMG524_Introduction = "RMG524_Introduction";

    //------------ RMG525
    public static string RMG525_Introduction = "RMG525_Introduction";

    //------------ RMG546
    public static string RMG546_Introduction = "RMG546_Introduction";

    //------------ RMG591
    public static string RMG591_Introduction = "RMG591_Introduction";

    //------------ RMG610
    public static string RMG610_Introduction = "RMG610_Introduction";

    //------------ RMG611
    public static string RMG611_Introduction = "RMG611_Introduction";

    //------------ RMG615
    public static string RMG615_Introduction = "RMG615_Introduction";

    //------------ RMG640
    public static string RMG640_Introduction = "RMG640_Introduction";

    //------------ RMG600
    public static string RMG600_Introduction = "RMG600_Introduction";

    #endregion

}
