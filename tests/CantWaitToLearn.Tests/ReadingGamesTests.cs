/*
 * Runs the reading games end to end against content files written to disk. Each test writes the
 * JSON entries and media a game needs into the reading programme's extracted content folder,
 * launches an exercise holding one interaction, then drives the loaded scene with taps, drags or
 * button clicks. Launch keeps the exercise's pending result in a field that AssertExerciseEnded
 * later polls, so every game test calls Launch before asserting. Most game tests make one wrong
 * move, check that exactly one mistake was counted, then answer right and expect the exercise to
 * end passed. One test reads the content cache directly and checks how the providers link entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.ReadingContent;
using MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem;
using MelvoRio.CantWaitToLearn.Interactions.RMG31;
using MelvoRio.CantWaitToLearn.Interactions.RMG35;
using MelvoRio.CantWaitToLearn.Interactions.RMG40;
using MelvoRio.CantWaitToLearn.Interactions.RMG440;
using MelvoRio.CantWaitToLearn.Interactions.RMG460;
using MelvoRio.CantWaitToLearn.Interactions.RMG591;
using MelvoRio.CantWaitToLearn.Interactions.RMG600;
using MelvoRio.CantWaitToLearn.Interactions.RMGBook;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;
using MelvoRio.CantWaitToLearn.Interactions.TypingInteraction;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ProgrammeModel = MelvoRio.CantWaitToLearn.Programme.Model.Programme;

namespace CantWaitToLearn.Tests
{
    /// <summary>Reading content and the reading mini-games, fed from the programme's content cache.</summary>
    public class ReadingGamesTests : GameTest
    {
        /// <summary>The reading programme as the remote configuration gives it (a font, the colours the games read).</summary>
        private static ProgrammeModel Reading => ServerProgramme("ua-uk-reading");

        /// <summary>Writes a content file where the programme's extracted packages would leave it.</summary>
        private static void WriteContent(string folder, string id, string json) => WriteContent(Reading, folder, id, json);

        /// <summary>
        /// Launch does not call this; the content test uses it to fill the providers directly,
        /// without starting a game.
        /// </summary>
        private static void LoadReadingContent() => Project.Resolve<IRemoteContentService>().LoadProgrammeContent(Reading);

        /// <summary>A tiny valid WAV clip (0.1 s of silence) written as a media file of a content library.</summary>
        private static string WriteClip(string library, string hash)
        {
            // Media files sit in a folder named after their library under the extracted content
            // path. The folder is created here, and WritePicture relies on that.
            var path = Path.Combine(RemoteContentService.GetContentExtractedPath(Reading), library);
            Directory.CreateDirectory(path);
            using (var writer = new BinaryWriter(File.Create(Path.Combine(path, hash + ".wav"))))
            {
                // A RIFF/WAV header written little-endian by BinaryWriter. The chunk size is 36
                // header bytes following the size field plus the 1600 data bytes.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + 1600); writer.Write("WAVEfmt ".ToCharArray());
                // Format chunk: 16 bytes long, PCM (1), one channel, 8000 samples per second and
                // 16000 bytes per second, which is 8000 samples of 2 bytes each.
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000);
                // Two bytes per sample block at 16 bits, then a data chunk of 1600 bytes. 1600 /
                // 16000 bytes per second gives the 0.1 s length.
                writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(1600);
                // With 16-bit samples, zero bytes are silence.
                writer.Write(new byte[1600]);
            }
            // Returns the media reference JSON that content entries embed, naming the file by hash
            // and extension.
            return "{\"hash\":\"" + hash + "\",\"ext\":\".wav\"}";
        }

        /// <summary>A picture (one blank pixel) written as a media file of a content library.</summary>
        private static string WritePicture(string library, string hash)
        {
            // Does not create the library folder. In WriteWords, WriteClip for the same library is
            // evaluated earlier in the same expression, so the folder already exists when this
            // runs.
            File.WriteAllBytes(Path.Combine(RemoteContentService.GetContentExtractedPath(Reading), library, hash + ".png"), new Texture2D(1, 1).EncodeToPNG());
            return "{\"hash\":\"" + hash + "\",\"ext\":\".png\"}";
        }

        /// <summary>Letters with their name and sound clips.</summary>
        private static void WriteLetters(params string[] letters)
        {
            // Each letter gets two clips, with name and sound prefixes that keep them apart from
            // the phonic and word clips WriteWords puts into the same library.
            foreach (var letter in letters)
                WriteContent("letters", letter, "{\"LetterId\":\"" + letter + "\",\"Lowercase\":\"" + letter + "\",\"NameAudio\":"
                    + WriteClip("words-media", "name-" + letter) + ",\"SoundAudio\":" + WriteClip("words-media", "sound-" + letter) + "}");
        }

        /// <summary>Words spelled letter by letter, each letter a phonic, with their audio and picture.</summary>
        private static void WriteWords(params string[] words)
        {
            // Every distinct character across all words becomes one phonic entry, so "cat" and
            // "dog" give six phonics, and words that share letters reuse them.
            foreach (var letter in words.SelectMany(w => w).Distinct())
                WriteContent("phonics", letter.ToString(), "{\"PhonicId\":\"" + letter + "\",\"PhoneticNotation\":\"" + letter + "\",\"Audio\":" + WriteClip("words-media", "phonic-" + letter) + "}");
            // Each word's breakdown pairs every character with the phonic of the same id, so "cat"
            // gives three entries: c, a and t.
            foreach (var word in words)
                WriteContent("words", word, "{\"WordId\":\"" + word + "\",\"Spelling\":\"" + word + "\",\"Audio\":" + WriteClip("words-media", "word-" + word)
                    + ",\"Illustration\":" + WritePicture("words-media", "picture-" + word) + ",\"Breakdown\":["
                    + string.Join(",", word.Select(l => "{\"Grapheme\":\"" + l + "\",\"Phoneme\":{\"PhonicId\":\"" + l + "\"}}")) + "]}");
        }

        /// <summary>A serialized field of a scene object (what the child sees and taps).</summary>
        private static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(target);

        /// <summary>What the exercise hands back when it ends.</summary>
        private Task<ExerciseResult> result;

        /// <summary>Signs a learner in to the reading programme, writes the game's interaction and an exercise of it,
        /// launches the exercise as a building does and runs frames until the game plays and has told its instructions;
        /// gives the game's data.</summary>
        private T Launch<T>(string scene, string type, string fields) where T : BaseInteractionData
        {
            // The interaction is always stored under the id "game" with three lives. The caller's
            // fields are spliced in after these, so they must be a comma-separated list of JSON
            // members without braces.
            WriteContent("interactions", "game", "{\"InteractionType\":\"" + type + "\",\"InteractionId\":\"game\",\"TotalLives\":3," + fields + "}");
            WriteContent("imagecollection", "imagecollection", "[]");
            FetchDemoPackages(Reading);
            // The exercise "ex" holds only the interaction written above, so the launch below runs
            // exactly that game.
            WriteContent("exercises", "ex", "{\"ExerciseType\":\"OrderedExercise\",\"ExerciseId\":\"ex\",\"Name\":\"ex\",\"Interactions\":[{\"InteractionId\":\"game\"}]}");
            // Empty instruction and media folders are created, so every library the content can
            // point to has a folder, even one a test writes nothing into.
            Directory.CreateDirectory(Path.Combine(RemoteContentService.GetContentExtractedPath(Reading), "content", "entries", "instructions"));
            foreach (var media in new[] { "fonts", "images", "audio", "words-media", "books-media", "sentences-media", "interaction-media" })
                Directory.CreateDirectory(Path.Combine(RemoteContentService.GetContentExtractedPath(Reading), media));
            SignInLearner(Reading);

            // The launch is turned into a Task and kept rather than awaited, because the test
            // drives frames itself. AssertExerciseEnded polls it for completion later.
            result = Project.Resolve<ExerciseLaunchCommand.Factory>().Create("ex", "b1", null, null).ExecuteAndWait().AsTask();
            Assert.True(RunUntil(() => IsLoaded("Exercise") && IsLoaded(scene)), scene + " did not load");
            // Fails the test if the scene's interaction data is not the type the caller asked for.
            var data = Assert.IsType<T>(SceneContainer(scene).Resolve<BaseInteractionData>());
            // The game takes taps once it is set up and its instructions are over.
            Assert.True(RunUntil(() => data.StateRX.Value == InteractionState.Playing && data.InstructionsCompleted.Value));
            Frames(10);
            return data;
        }

        /// <summary>The game ends in success with the mistakes made, and its exercise ends and hands its result back.</summary>
        private void AssertExerciseEnded(BaseInteractionData data, int mistakes)
        {
            // Polls until the task stored by Launch has finished. Result is read only after that,
            // so reading it does not block.
            Assert.True(RunUntil(() => result.IsCompleted, 20000), "the exercise did not end");
            Assert.True(data.IsSuccess);
            Assert.Equal(mistakes, data.MistakesMade);
            Assert.Equal(ExerciseResult.CompletionState.Complete, result.Result.CompletionStatus);
            Assert.Equal(ExerciseResult.SuccessState.Passed, result.Result.SuccessStatus);
        }

        /// <summary>After one mistake the right answer ends the game in success, and the exercise with it.</summary>
        private void AssertPassedWithOneMistake(string scene, BaseInteractionData data, Action answerRight)
        {
            // The wrong answer just given must have been counted exactly once before the right
            // answer is tried.
            Assert.Equal(1, SceneContainer(scene).Resolve<AttemptSystemController>().CurrentMistakesRX.Value);
            Frames(120);
            answerRight();
            AssertExerciseEnded(data, 1);
        }

        /// <summary>Presses the mouse on the object at one point, drags to another and lets go there (the canvas sits
        /// at the world origin, so screen and world points agree).</summary>
        private static void Drag(GameObject pressed, Vector3 from, Vector3 to)
        {
            // The pointer is placed before the press so the press lands at the start point. The
            // pointer-down event is sent straight to the pressed object instead of being found by
            // a raycast.
            Input.mousePosition = from;
            Input.Press(KeyCode.Mouse0);
            ExecuteEvents.Execute(pressed, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            // Five frames move the pointer in equal steps. Going from (0,0) to (100,0), it passes
            // x = 20, 40, 60 and 80 and ends on 100, so the last step reaches the target exactly.
            for (var step = 1; step <= 5; step++)
            {
                Frames(1);
                Input.mousePosition = Vector3.Lerp(from, to, step / 5f);
            }
            // One frame runs with the pointer already at the target before the button is released,
            // and two more frames follow the release.
            Frames(1);
            Input.Release(KeyCode.Mouse0);
            Frames(2);
        }

        /// <summary>Drags the answer from where it lies onto the slot.</summary>
        private static void DropOn(DragAndDropAnswer answer, DragAndDropSlot slot) =>
            Drag(answer.gameObject, answer.transform.position, slot.transform.position);

        /// <summary>
        /// Four letters give one target and three wrong options, hence four draggables. Answer
        /// picks the first draggable whose target id matches "a" when right is true, or does not
        /// match it when right is false.
        /// </summary>
        [Fact]
        public void SimpleSoundMatchDraggingTheLetterOfTheNameSucceeds()
        {
            WriteLetters("a", "b", "c", "d");
            var data = Launch<SimpleSoundMatchInteractionData>("RMGSimpleSoundMatch", "MG220Interaction",
                "\"TargetLetterOptions\":[\"a\"],\"IncorrectLetterOptions\":[\"b\",\"c\",\"d\"]");
            Assert.Equal("a", data.InteractionMatchPractice.Target.AnswerText);
            var view = SceneContainer("RMGSimpleSoundMatch").Resolve<SimpleSoundMatchInteractionView>();
            Assert.Equal(4, view.Draggables.Count);
            DragAndDropAnswer Answer(bool right) => view.Draggables.First(d => (d.GetComponent<SimpleSoundMatchAnswer>().GetTargetId() == "a") == right);

            DropOn(Answer(false), view.Slot);
            AssertPassedWithOneMistake("RMGSimpleSoundMatch", data, () => DropOn(Answer(true), view.Slot));
        }

        /// <summary>
        /// Checks that entries which refer to others by id come back linked to the full entries. It
        /// reads the cache without launching a game.
        /// </summary>
        [Fact]
        public void ReadingContentIsReadFromTheProgrammeContentCache()
        {
            WriteContent("phonics", "c", "{\"PhonicId\":\"c\",\"PhoneticNotation\":\"k\"}");
            WriteContent("phonics", "a", "{\"PhonicId\":\"a\",\"PhoneticNotation\":\"æ\"}");
            WriteContent("phonics", "ca", "{\"PhonicId\":\"ca\",\"Deconstruct\":[{\"PhonicId\":\"c\"},{\"PhonicId\":\"a\"}]}");
            WriteContent("words", "cat", "{\"WordId\":\"cat\",\"Spelling\":\"cat\",\"Breakdown\":[{\"Grapheme\":\"c\",\"Phoneme\":{\"PhonicId\":\"c\"}},{\"Grapheme\":\"a\",\"Phoneme\":{\"PhonicId\":\"a\"}}]}");
            WriteContent("letters", "b", "{\"LetterId\":\"b\",\"Lowercase\":\"b\",\"KeyboardPosition\":4}");
            WriteContent("sentences", "s1", "{\"SentenceID\":\"s1\",\"Text\":\"The cat sat.\"}");
            WriteContent("books", "book", "{\"BookId\":\"book\",\"Title\":\"Cats\",\"FrontCredits\":\"By us\",\"License\":\"CC\",\"BookType\":\"Pink\",\"Pages\":["
                + "{\"Id\":1,\"PageType\":\"PageText\",\"Text\":\"A cat.\"},"
                + "{\"Id\":2,\"PageType\":\"WordList\",\"Words\":[{\"WordId\":\"cat\"},{\"WordId\":\"cat\"}]},"
                + "{\"Id\":3,\"PageType\":\"PageQuestion\",\"Text\":\"Cat?\",\"Answers\":[{\"Text\":\"Yes\",\"IsCorrect\":true}]}]}");
            LoadReadingContent();

            var word = Project.Resolve<WordContentProvider>().GetContent("cat");
            // The word's breakdown names its phonics only by id. The notations "k" and "æ" come
            // from the phonic entries written above.
            Assert.Equal(new[] { "k", "æ" }, word.Breakdown.Select(entry => entry.Phoneme.PhoneticNotation));
            Assert.Equal(new[] { "c", "a" }, Project.Resolve<PhonicContentProvider>().GetContent("ca").Deconstruct.Select(p => p.PhonicId));
            // Asking for "B" finds the entry stored under lowercase "b" and reports that the
            // requested case was not lowercase.
            var letter = Project.Resolve<LetterContentProvider>().GetContentWithLetterCase("B");
            Assert.Equal(("b", false), (letter.Letter.LetterId, letter.IsLowercase));
            Assert.Equal("The cat sat.", Project.Resolve<SentenceContentProvider>().GetContent("s1").Text);

            var book = Project.Resolve<BookContentProvider>().GetContent("book");
            Assert.Equal(BookType.Pink, book.BookType);
            // The three pages in the file become six: a front licence page carrying FrontCredits,
            // the text page, one word-list page per listed word (both holding the same word object
            // the word provider returned), the question page, and a back licence page carrying
            // License.
            Assert.Collection(book.Pages,
                page => Assert.Equal("By us", Assert.IsType<BookData.PageLicense>(page).LicenseUpperText),
                page => Assert.Equal("A cat.", Assert.IsType<BookData.PageText>(page).Text),
                page => Assert.Same(word, Assert.IsType<BookData.PageWordList>(page).Word),
                page => Assert.Same(word, Assert.IsType<BookData.PageWordList>(page).Word),
                page => Assert.True(Assert.IsType<BookData.PageQuestion>(page).Answers.Single().IsCorrect),
                page => Assert.Equal("CC", Assert.IsType<BookData.PageLicense>(page).LicenseBottomText));
        }

        /// <summary>
        /// Four words give one correct picture and three wrong ones to drag onto the single slot.
        /// </summary>
        [Fact]
        public void RMG31DraggingThePictureOfTheSpokenWordSucceeds()
        {
            WriteWords("cat", "dog", "sun", "hat");
            var data = Launch<RMG31InteractionData>("RMG31", "MG31Interaction",
                "\"CorrectWordOptions\":[\"cat\"],\"IncorrectWordOptions\":[\"dog\",\"sun\",\"hat\"]");
            var view = SceneContainer("RMG31").Resolve<RMG31InteractionInteractionView>();
            Assert.Equal(4, view.Draggables.Count);
            DragAndDropAnswer Answer(bool right) => view.Draggables.First(d => (d.GetComponent<RMG31DragAndDropAnswer>().GetTargetId() == "cat") == right);

            DropOn(Answer(false), view.Slot);
            AssertPassedWithOneMistake("RMG31", data, () => DropOn(Answer(true), view.Slot));
        }

        /// <summary>
        /// With three letters and a correct count of 2, the view shows ten tiles, two of them the
        /// target. That leaves eight wrong tiles for the one mistake.
        /// </summary>
        [Fact]
        public void RMG600TappingEveryTileOfTheTargetLetterSucceeds()
        {
            WriteLetters("a", "b", "c");
            var data = Launch<RMG600InteractionData>("RMG600", "MG600Interaction",
                "\"TargetLetterOptions\":[\"a\"],\"IncorrectLetterOptions\":[\"b\",\"c\"],\"CorrectLetterCount\":2");
            var answers = SceneContainer("RMG600").Resolve<RMG600InteractionView>().Answers;
            Assert.Equal(10, answers.Count);
            Assert.Equal(2, answers.Count(a => a.IsCorrect));

            Tap(answers.First(a => !a.IsCorrect));
            AssertPassedWithOneMistake("RMG600", data, () =>
            {
                // The correct tiles are copied to a list before any tap, so changes made while
                // tapping cannot alter which tiles get tapped.
                foreach (var answer in answers.Where(a => a.IsCorrect).ToList())
                    Tap(answer);
            });
        }

        /// <summary>
        /// No words are written. The clickables' X and Y values from the JSON become the anchored
        /// positions checked below.
        /// </summary>
        [Fact]
        public void RMG440ExploringHalfThePicturesThenSubmittingSucceeds()
        {
            var data = Launch<RMG440InteractionData>("RMG440", "MG440Interaction", "\"BackgroundImageId\":\"park\",\"Clickables\":["
                + "{\"ImageId\":\"dog\",\"X\":10,\"Y\":20,\"SizeWidth\":100,\"SizeHeight\":100,\"AudioId\":\"dog\"},"
                + "{\"ImageId\":\"cat\",\"X\":200,\"Y\":20,\"SizeWidth\":100,\"SizeHeight\":100,\"AudioId\":\"cat\"}]");
            var view = SceneContainer("RMG440").Resolve<RMG440InteractionView>();
            Assert.Equal(2, view.Clickables.Count);
            Assert.Equal(new Vector2(200, 20), view.Clickables[1].GetComponent<RectTransform>().anchoredPosition);
            Assert.False(view.SubmitButton.gameObject.activeSelf);

            // Clicking the first of the two pictures is enough to show the submit button; the
            // second picture is never clicked.
            Field<Button>(view.Clickables[0], "button").onClick.Invoke();
            Assert.True(RunUntil(() => view.SubmitButton.gameObject.activeSelf), "the submit button did not show");
            view.SubmitButton.onClick.Invoke();
            AssertExerciseEnded(data, 0);
        }

        /// <summary>
        /// The single question page is reached by pressing start, then next on the text page. The
        /// game ends with no mistakes counted even though one wrong answer is given.
        /// </summary>
        [Fact]
        public void RMGBookReadingToTheEndWithTheQuestionAnsweredSucceeds()
        {
            WriteContent("books", "cats", "{\"BookId\":\"cats\",\"Title\":\"Cats\",\"BookType\":\"Blue\",\"Pages\":["
                + "{\"Id\":1,\"PageType\":\"PageText\",\"Text\":\"A cat sat.\"},"
                + "{\"Id\":2,\"PageType\":\"PageQuestion\",\"Text\":\"Did the cat sit?\",\"Answers\":[{\"Text\":\"No\",\"IsCorrect\":false},{\"Text\":\"Yes\",\"IsCorrect\":true},{\"Text\":\"A dog\",\"IsCorrect\":false}]}]}");
            var data = Launch<RMGBookInteractionData>("RMGBook", "MG110Interaction", "\"BookId\":\"cats\"");
            var view = SceneContainer("RMGBook").Resolve<RMGBookInteractionView>();
            Assert.Equal(2, view.BookPages.Count);

            view.BookStartButton.onClick.Invoke();
            Frames(60);
            view.BookPages[0].NextButton.onClick.Invoke();
            Frames(60);
            AnswerButton AnswerButton(string name) => Field<AnswerButton>(view.BookPages[1], name);
            // The assert pins the right answer to the second button, so the first button clicked
            // below is a wrong answer.
            Assert.Equal("Yes", AnswerButton("answerButton2").Answer.Text);
            AnswerButton("answerButton1").GetComponent<Button>().onClick.Invoke();
            Frames(60);
            // After a wrong answer and 60 frames, the game has still not succeeded.
            Assert.NotEqual(InteractionState.Success, data.StateRX.Value);
            AnswerButton("answerButton2").GetComponent<Button>().onClick.Invoke();
            // A wrong answer in a book only shows feedback: it costs no attempt.
            AssertExerciseEnded(data, 0);
        }

        /// <summary>
        /// Only "cat" is the target; "dog" is written as content too. Type presses the key for each
        /// character and then submit, and First throws if the keyboard has no key for a character.
        /// </summary>
        [Fact]
        public void TypingTheSpokenWordOnTheKeyboardSucceeds()
        {
            WriteWords("cat", "dog");
            var data = Launch<TypingInteractionData>("RMGTypingInteraction", "MG512Interaction", "\"CorrectWordOptions\":[\"cat\"]");
            var view = SceneContainer("RMGTypingInteraction").Resolve<TypingInteractionView>();
            var keys = view.Keyboard.GetComponentsInChildren<KeyButton>();
            void Type(string text)
            {
                foreach (var character in text)
                    Field<Button>(keys.First(k => k.Character == character), "button").onClick.Invoke();
                Field<Button>(view.Keyboard, "submitButton").onClick.Invoke();
                Frames(5);
            }

            Type("cot");
            // A wrong word is cleared from the input and counts as one mistake.
            Assert.Equal("", view.InputText.text);
            AssertPassedWithOneMistake("RMGTypingInteraction", data, () => Type("cat"));
        }

        /// <summary>
        /// Three words give three pictures and three labelled slots. The labels are compared after
        /// sorting, so the check holds whatever order the slots come in.
        /// </summary>
        [Fact]
        public void RMG40MatchingEachPictureToItsWordSucceeds()
        {
            WriteWords("cat", "dog", "sun");
            var data = Launch<WordImageMatchInteractionData>("RMG40", "MG40Interaction", "\"CorrectWordOptions\":[\"cat\",\"dog\",\"sun\"]");
            var view = SceneContainer("RMG40").Resolve<RMG40InteractionView>();
            Assert.Equal(3, view.Draggables.Count);
            var words = view.Slots.Select(slot => slot.transform.parent.GetComponentInChildren<TMPro.TMP_Text>().text).ToList();
            Assert.Equal(new[] { "cat", "dog", "sun" }, words.OrderBy(w => w));

            DropOn(view.Draggables[1], view.Slots[0]);
            // A picture dropped on the wrong slot is not kept there, so its slot index stays null.
            Assert.Null(view.Draggables[1].AddedToSlotIndex);
            AssertPassedWithOneMistake("RMG40", data, () =>
            {
                // The right answer relies on draggable i belonging to slot i in both lists.
                for (var i = 0; i < 3; i++)
                    DropOn(view.Draggables[i], view.Slots[i]);
            });
        }

        /// <summary>
        /// One three-letter word gives three sound tiles and three slots, each slot at a different
        /// horizontal position.
        /// </summary>
        [Fact]
        public void RMG35BuildingTheWordSoundBySoundSucceeds()
        {
            WriteWords("cat");
            var data = Launch<RMG35InteractionData>("RMG35", "MG35Interaction", "\"CorrectWordOptions\":[\"cat\"]");
            var view = SceneContainer("RMG35").Resolve<RMG35InteractionView>();
            Assert.Equal(3, view.Draggables.Count);
            Assert.Equal(3, view.Slots.Select(slot => slot.transform.position.x).Distinct().Count());

            DropOn(view.Draggables[1], view.Slots[0]);
            AssertPassedWithOneMistake("RMG35", data, () =>
            {
                for (var i = 0; i < 3; i++)
                    DropOn(view.Draggables[i], view.Slots[i]);
            });
        }

        /// <summary>
        /// Two words give two draggables, one missing sound per word. The first slot's helper image
        /// must already have a sprite.
        /// </summary>
        [Fact]
        public void RMG591FillingTheMissingSoundOfEachWordSucceeds()
        {
            WriteWords("cat", "dog");
            var data = Launch<RMG591InteractionData>("RMG591", "MG591Interaction", "\"CorrectWordOptions\":[\"cat\",\"dog\"]");
            var view = SceneContainer("RMG591").Resolve<RMG591InteractionView>();
            Assert.Equal(2, view.Draggables.Count);
            Assert.NotNull(Field<Image>(view.Slots[0].GetComponent<RMG591Slot>(), "helperImage").sprite);

            DropOn(view.Draggables[1], view.Slots[0]);
            Assert.Null(view.Draggables[1].AddedToSlotIndex);
            AssertPassedWithOneMistake("RMG591", data, () =>
            {
                // Each word's missing sound goes to its own slot, in index order.
                DropOn(view.Draggables[0], view.Slots[0]);
                DropOn(view.Draggables[1], view.Slots[1]);
            });
        }

        /// <summary>
        /// No content is written: the lowercase letter "l" is the whole setup. Sixty frames run
        /// before the pen is checked.
        /// </summary>
        [Fact]
        public void RMG460TracingTheLetterAlongItsStrokeSucceeds()
        {
            var data = Launch<RMG460InteractionData>("RMG460", "MG460Interaction", "\"TargetLetter\":\"l\",\"TargetLetterCase\":\"Lower\"");
            var traced = SceneContainer("RMG460").Resolve<RMG460InteractionView>().GetComponentInChildren<TraceableLetter>();
            Assert.Equal('l', traced.Character);
            Frames(60);

            // The pen waits where the stroke starts; a short drag draws only the stroke's start.
            var pen = traced.GetComponentInChildren<DraggableAlongBezierController>();
            var stroke = traced.GetComponentInChildren<BezierSolution.BezierSpline>();
            Assert.True(Vector3.Distance(stroke.GetPoint(0), pen.transform.position) < 1, "the pen is not at the stroke's start");
            // Dragging only to 0.2 along the spline must leave the letter incomplete.
            Drag(pen.gameObject, stroke.GetPoint(0), stroke.GetPoint(0.2f));
            Frames(60);
            Assert.False(traced.IsCompletedRX.Value);

            // The child draws on from there to the stroke's end.
            Drag(pen.gameObject, pen.transform.position, stroke.GetPoint(1));
            // The second drag starts from where the first one left the pen, not from the stroke's
            // start. The pen's position on the curve's 0 to 1 parameter must then reach at least
            // 0.99.
            Assert.True(pen.CurrentNormalizedT >= 0.99f, "the stroke was not traced to its end: " + pen.CurrentNormalizedT);
            AssertExerciseEnded(data, 0);
        }
    }
}
