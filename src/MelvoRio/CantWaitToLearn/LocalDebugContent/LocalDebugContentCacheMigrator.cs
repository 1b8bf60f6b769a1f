/*
 * Meets the content cache migrator contract without doing any work: each migration returns an
 * already completed task. The collection overload awaits the single-programme overload for each
 * programme in turn, so it also finishes at once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
namespace MelvoRio.CantWaitToLearn.LocalDebugContent
{

    public class LocalDebugContentCacheMigrator : IContentCacheMigrator
    {
        public async Task ExecuteMigrateToChunksManifests(IEnumerable<Programme.Model.Programme> programmes)
        {
            foreach (var programme in programmes)
            {
                await ExecuteMigrateToChunksManifests(programme);
            }
        }

        public Task ExecuteMigrateToChunksManifests(Programme.Model.Programme programme)
        {
            return Task.CompletedTask;
        }

        public Task ExecuteMigrations()
        {
            return Task.CompletedTask;
        }
    }

}
