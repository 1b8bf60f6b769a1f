/*
 * Data holder pairing a background location type with an image reference.
 */
namespace MelvoRio.CantWaitToLearn.Grades
{
    public class Background
    {
        public BackgroundLocationType Location;
        public string ImageReference;
    }
}
