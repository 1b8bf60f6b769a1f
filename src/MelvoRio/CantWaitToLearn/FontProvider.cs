/*
 * Holds TextMeshPro font assets built from files in the content service's fonts folder, keyed by
 * reference id. Lookups fall back to a chosen default id and then to the first stored font. Reset
 * empties the store but keeps the default id, so a font added later under that id becomes the
 * default again.
 */
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Content;
using Zenject;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Diagnostics;

namespace MelvoRio.CantWaitToLearn
{
    public class FontProvider : IProgrammeResettableProvider
    {

        [Inject]
        private PersistentContentService contentService;

        private Dictionary<string, TMP_FontAsset> FontsById { get; set; } = new Dictionary<string, TMP_FontAsset>();

        private string defaultFontId;

        public UniTask Reset()
        {
            ClearFonts();
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Does all its work synchronously and returns an already completed task.
        /// </summary>
        public UniTask AddFonts(IEnumerable<FontReference> fontReferences)
        {
            UnityEngine.Debug.Log("[FontProvider] Initializating fonts...");

            Stopwatch sw = new Stopwatch();
            sw.Start();

            foreach (FontReference reference in fontReferences)
            {
                TMP_FontAsset font = TMP_FontAsset.CreateFontAsset(new UnityEngine.Font(contentService.GetFullPath("fonts", reference.FontAsset)));
                font.name = reference.FontAsset;

                // Dictionary.Add throws on a repeated id, and the fonts added before it stay in
                // place.
                FontsById.Add(reference.Id, font);
            }

            sw.Stop();
            UnityEngine.Debug.Log($"[FontProvider] Initialization took {sw.ElapsedMilliseconds} milliseconds.");

            return UniTask.CompletedTask;
        }

        public void SetDefaultFont(FontReference fontReference)
        {
            this.SetDefaultFont(fontReference.Id);
        }

        public void SetDefaultFont(string fontId)
        {
            this.defaultFontId = fontId;
        }

        public TMP_FontAsset GetDefaultFont()
        {
            // When there is no default id, or the id is unknown, this falls back to the first
            // stored font, or null when no fonts are stored.
            if (this.defaultFontId == null || !this.FontsById.ContainsKey(this.defaultFontId))
            {
                return this.FontsById.Values.FirstOrDefault();
            }

            return this.FontsById[this.defaultFontId];
        }

        public void ClearFonts()
        {
            this.FontsById.Clear();
        }

        public TMP_FontAsset GetRandomFont()
        {
            // The int overload of Range excludes its upper bound, so any stored font can be
            // picked; with no fonts stored, ElementAt(0) throws.
            return this.FontsById.ElementAt(UnityEngine.Random.Range(0, this.FontsById.Count)).Value;
        }

        public TMP_FontAsset GetFontById(string id)
        {
            // An unknown id gets the default font rather than null.
            if(!this.FontsById.ContainsKey(id))
            {
                return this.GetDefaultFont();
            }

            return this.FontsById[id];
        }
    }
}
