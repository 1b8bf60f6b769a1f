/*
 * Holds the in-memory reading content: books with typed pages, letters, phonics, sentences and
 * words. Each class exposes its own key property as Id through IReadingContentData. Unlike the
 * DTOs in ReadingDTO.cs, links between entries here hold whole objects rather than id references.
 * For example, phonic parts are PhonicData, a word page holds a WordData, and a breakdown entry's
 * phoneme is a PhonicData.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    #region Book Data

    public class BookData : IReadingContentData
    {
        /// <summary>
        /// Id only forwards to BookId, so the two always read the same value, and changing the Id
        /// means setting BookId.
        /// </summary>
        public string Id => BookId;

        public string BookId { get; set; }
        public string Title { get; set; }
        public string FrontCredits { get; set; }
        public string BackCredits { get; set; }
        public string License { get; set; }
        public BookType BookType { get; set; }
        public ImageReference CoverIllustration { get; set; }
        public AudioReference CoverAudio { get; set; }

        // Pages
        public List<BasePage> Pages { get; set; }

        /// <summary>
        /// BasePage is concrete and has no PageType string, unlike BasePageDto, so page kinds here
        /// are told apart only by their runtime subclass.
        /// </summary>
        public class BasePage 
        {
            public int Id { get; set; }
        }

        public class PageText : BasePage 
        {
            public string Text { get; set; }
            public AudioReference Audio { get; set; }
            public ImageReference Illustration { get; set; }
        }

        public class DoubleText : BasePage
        {
            public string FirstText { get; set; }
            public string SecondText { get; set; }
            public AudioReference FirstAudio { get; set; }
            public AudioReference SecondAudio { get; set; }
        }

        public class PageQuestion : BasePage 
        {
            public class Answer 
            {
                public string Text { get; set; }
                public bool IsCorrect { get; set; }
                /// <summary>
                /// Question points back to the owning PageQuestion, so the graph is cyclic
                /// (question to answers to question), and any code that walks it recursively has to
                /// stop at this reference.
                /// </summary>
                public PageQuestion Question { get; set; }
            }
            public string Text { get; set; }
            public List<Answer> Answers { get; set; }
        }

        /// <summary>
        /// A sound-button page carries no data beyond its Id.
        /// </summary>
        public class PageSoundButton : BasePage { }

        public class PageWordList : BasePage
        {
            /// <summary>
            /// This page holds a single resolved WordData, while PageWordListDTO holds a list of
            /// id-only word references.
            /// </summary>
            public WordData Word { get; set; }
        }

        public class PageLicense : BasePage
        {
            public string LicenseUpperText { get; set; }
            public string LicenseBottomText { get; set; }
        }
    }

    #endregion

    #region Letter Data

    public class LetterData : IReadingContentData
    {
        public string Id => LetterId;

        public string LetterId { get; set; }
        public string Lowercase { get; set; }
        /// <summary>
        /// Uppercase is not stored. It is recomputed from Lowercase with invariant casing on every
        /// read, so "a" gives "A", and reading it while Lowercase is null throws
        /// NullReferenceException.
        /// </summary>
        public string Uppercase => Lowercase.ToUpperInvariant();
        public int KeyboardPosition { get; set; }
        public AudioReference NameAudio { get; set; }
        public AudioReference SoundAudio { get; set; }
    }

    #endregion

    #region Phonics Data

    public class PhonicData : IReadingContentData
    {
        public string Id => PhonicId;

        public string PhonicId { get; set; }
        public string PhoneticNotation { get; set; }
        public string Color { get; set; }
        public AudioReference Audio { get; set; }
        /// <summary>
        /// Deconstruct lists the phonics this phonic is made of as full PhonicData objects, and
        /// PhonicDto holds id-only references in the same slot.
        /// </summary>
        public List<PhonicData> Deconstruct { get; set; }
    }

    #endregion

    #region Sentence Data

    public class SentenceData : IReadingContentData
    {
        /// <summary>
        /// Id forwards to SentenceID, which is spelled with a capital "ID" unlike the other key
        /// properties.
        /// </summary>
        public string Id => SentenceID;

        public string SentenceID { get; set; }
        public string Text { get; set; }
        public AudioReference Audio { get; set; }
        public ImageReference Illustration { get; set; }
    }

    #endregion

    #region Word Data

    public class WordData : IReadingContentData
    {
        public string Id => WordId;

        public string WordId { get; set; }
        public string Spelling { get; set; }
        public string EnglishWord { get; set; }
        public AudioReference Audio { get; set; }
        public ImageReference Illustration { get; set; }
        /// <summary>
        /// Breakdown is an ordered list of grapheme and phoneme pairs, and each phoneme is a
        /// resolved PhonicData rather than a PhonicId.
        /// </summary>
        public List<BreakdownEntry> Breakdown { get; set; }

        public class BreakdownEntry
        {
            public string Grapheme { get; set; }
            public PhonicData Phoneme { get; set; }
        }
    }

    #endregion
}
