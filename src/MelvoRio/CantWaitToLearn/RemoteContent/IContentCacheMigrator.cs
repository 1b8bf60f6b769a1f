/*
 * Declares content cache migrations as awaitable Tasks, including a move to chunk manifests for
 * one programme or for many.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public interface IContentCacheMigrator
    {
        Task ExecuteMigrations();
        Task ExecuteMigrateToChunksManifests(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme);
        Task ExecuteMigrateToChunksManifests(IEnumerable<MelvoRio.CantWaitToLearn.Programme.Model.Programme> programmes);
    }
}
