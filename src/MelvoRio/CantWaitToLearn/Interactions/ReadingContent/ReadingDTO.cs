/*
 * Defines the JSON shapes of reading content as read by Newtonsoft.Json. Book pages are
 * polymorphic: the attribute on BasePageDto sends every page object through JsonBookPageConverter.
 * That converter loads the object, reads its PageType string and passes a fresh reader to a
 * generic converter, which creates the matching concrete DTO and fills it. Links to other entries
 * are id-only references (PhonicReferenceDto, WordReference). Both converters are read-only, and
 * writing a page throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.Interactions.ReadingContent
{
    #region Book DTO

    public class BookDto
    {
        public string BookId { get; set; }
        public string Title { get; set; }
        public string FrontCredits { get; set; }
        public string BackCredits { get; set; }
        public string License { get; set; }

        /// <summary>
        /// BookType is read from the enum member name as a string, not from its number, so the JSON
        /// value must match a BookType member name.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public BookType BookType { get; set; }

        public ImageReference CoverIllustration { get; set; }
        public AudioReference CoverAudio { get; set; }

        //Pages
        public List<BasePageDto> Pages { get; set; }

        /// <summary>
        /// The attribute sits on the abstract base, so Json.NET uses this converter for each
        /// element of Pages. Json.NET has no other way to pick a concrete subclass for an abstract
        /// element type.
        /// </summary>
        [JsonConverter(typeof(JsonBookPageConverter))]
        public abstract class BasePageDto
        {
            public int Id { get; set; }
            /// <summary>
            /// PageType is the discriminator. It must equal one of the pageTypeToConverter keys
            /// exactly, because the default dictionary comparer is case-sensitive. Populate also
            /// copies it onto the DTO.
            /// </summary>
            public string PageType { get; set; }
        }

        public class PageTextDto : BasePageDto
        {
            public string Text { get; set; }
            public AudioReference Audio { get; set; }
            public ImageReference Illustration { get; set; }
        }

        public class DoubleTextDto : BasePageDto
        {
            public string FirstText { get; set; }
            public string SecondText { get; set; }
            public AudioReference FirstAudio { get; set; }
            public AudioReference SecondAudio { get; set; }
        }

        public class PageQuestionDto : BasePageDto
        {
            public class AnswerDto
            {
                public string Text { get; set; }
                public bool IsCorrect { get; set; }
            }

            public string Text { get; set; }
            public List<AnswerDto> Answers { get; set; }
        }

        public class PageWordListDTO : BasePageDto
        {
            public class WordReference
            {
                public string WordId { get; set; }
            }

            /// <summary>
            /// Words carries only WordId values, not word content.
            /// </summary>
            public List<WordReference> Words { get; set; }
        }

        public class PageSoundButtonDTO : BasePageDto { }

        private class JsonBookPageConverter : JsonConverter<BasePageDto>
        {
            /// <summary>
            /// Maps each PageType string to a typed converter. The keys "WordList" and
            /// "SoundButton" do not match their class names, so the JSON must use these keys rather
            /// than the class names. Each converter instance builds its own map.
            /// </summary>
            private readonly Dictionary<string, JsonConverter> pageTypeToConverter = new Dictionary<string, JsonConverter>()
            {
                { "PageText",        new JsonBookPageConverter<PageTextDto>() },
                { "DoubleText",      new JsonBookPageConverter<DoubleTextDto>() },
                { "PageQuestion",    new JsonBookPageConverter<PageQuestionDto>() },
                { "WordList",        new JsonBookPageConverter<PageWordListDTO>() },
                { "SoundButton",     new JsonBookPageConverter<PageSoundButtonDTO>() },
            };

            public override bool CanRead => true;
            public override bool CanWrite => false;

            public override BasePageDto ReadJson(JsonReader reader, Type objectType, BasePageDto existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                //load the data object
                JObject jObject = JObject.Load(reader);

                // The null-conditional operator makes pageType null when the JSON object has no
                // PageType property.
                var pageType = jObject["PageType"]?.Value<string>();

                //manually do the deserialization based on the type of page
                if (pageType == null || !pageTypeToConverter.TryGetValue(pageType, out var converter))
                {
                    // A missing or unrecognized PageType yields a null entry in Pages instead of
                    // an exception, so code reading Pages has to expect nulls.
                    return null;
                }

                // deserialize object using JSON converter
                BasePageDto page = (BasePageDto)converter.ReadJson(jObject.CreateReader(), objectType, existingValue, serializer);
                return page;
            }

            public override void WriteJson(JsonWriter writer, BasePageDto value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        private class JsonBookPageConverter<TPageDto> : JsonConverter where TPageDto : BasePageDto, new()
        {
            public override bool CanRead => true;
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                // Accepts TPageDto and its subclasses. In this file the instances are called
                // directly from the map, so this check is not on that path.
                return typeof(TPageDto).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // The new() constraint lets the converter build the concrete page before filling
                // it.
                TPageDto page = new TPageDto();

                //manually do the deserialization based on the type of page
                serializer.Populate(reader, page);

                return page;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }

    #endregion

    #region Letter DTO

    public class LetterDto
    {
        public string LetterId { get; set; }
        public string Lowercase { get; set; }
        public int KeyboardPosition { get; set; }
        public AudioReference NameAudio { get; set; }
        public AudioReference SoundAudio { get; set; }
    }

    #endregion

    #region Phonic DTO

    public class PhonicDto
    {
        public string PhonicId { get; set; }
        public string PhoneticNotation { get; set; }
        public string Color { get; set; }
        public AudioReference Audio { get; set; }
        /// <summary>
        /// Each entry names a component phonic by PhonicId only.
        /// </summary>
        public List<PhonicReferenceDto> Deconstruct { get; set; }
    }

    public class PhonicReferenceDto
    {
        public string PhonicId { get; set; }
    }

    #endregion

    #region Word DTO

    public class WordDto
    {
        public string WordId { get; set; }
        public string Spelling { get; set; }
        public string EnglishWord { get; set; }
        public AudioReference Audio { get; set; }
        public ImageReference Illustration { get; set; }
        public List<BreakdownEntryDto> Breakdown { get; set; }

        public class BreakdownEntryDto
        {
            public string Grapheme { get; set; }
            /// <summary>
            /// The phoneme is referenced by PhonicId only.
            /// </summary>
            public PhonicReferenceDto Phoneme { get; set; }
        }
    }
    #endregion
}
