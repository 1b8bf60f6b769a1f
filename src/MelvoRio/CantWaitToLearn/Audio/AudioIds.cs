/*
 * Numbers each sound with an explicit enum value, grouped by category: general UI near 0,
 * transitions in the 100s, feedback in the 200s, rewards in the 300s, then 400, 500, 600 and the
 * 9000s.
 */
namespace MelvoRio.CantWaitToLearn.Audio
{
    // Define IDs of the sounds.
    public enum AudioIds
    {
        // General UI
        Click = 2,
        /// <summary>
        /// AltClick and Pop share the value 2 with Click, so all three compare equal, and any map
        /// keyed by this enum holds one entry for them.
        /// </summary>
        AltClick = 2,
        Pop = 2,
        Woosh = 3,

        // Transitions
        TransitionToNeighborhood = 100,
        TransitionFromNeighborhood = 101,
        TransitionToExercise = 102,
        BuildingEnter = 105,

        // Feedback
        CorrectFeedback = 200,
        IncorrectFeedback = 201,
        AttemptLost = 202,

        ExerciseClear = 205,
        Progress = 207,
        BookFlip = 208,
        CloseBook = 209,
        SlideBook = 210,
        FlipBookPages = 211,

        BossVictory = 250,
        BossReveal = 251,

        BadgeVictory = 300,
        Fanfare = 301,
        Trumpet = 302,
        BigWin = 303,
        Applause = 304,
        Pop2 = 305,
        RewardAvailable = 306,
        Pop3 = 307,

        // Other UI
        MeterFill = 400,
        BubbleComplete = 401,

        // Cutscenes
        CutscenePopIn = 500,

        //BOARD GAMES
        Grass = 600,
        Ambience = 601,
        Bell = 602,

        //AMBIENT 
        GenericAmbient = 9001,
        GenericExerciseMusic = 9002
    }
}
