/*
 * A named group of package ids tied to a grade id; PackageIds starts as an empty list rather than
 * null.
 */
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public class ContentChunk
    {
        public string Id { get; set; }
        public string GradeId { get; set; }
        public List<string> PackageIds { get; set; } = new List<string>();
    }
}
