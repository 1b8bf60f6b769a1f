/*
 * Integration tests for shared app services, each resolved from the Project container or created
 * directly, then checked by behaviour: event dispatch order and cancellation, input validation on
 * Unity input fields, equation generation and evaluation, colour assignment, runtime atlas
 * packing, settings loading, HTTP result classification, blob storage round trips and localization
 * fetching. The GameTest base supplies Project, Await and Frames. Await runs an async service call
 * to completion, and Frames advances Unity frames between steps. Several tests call the server at
 * Server.BaseUrl, so their results depend on the files that server serves.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRio.CantWaitToLearn.Colors;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.BuildPipeline;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Network;
using MelvoRio.CantWaitToLearn.RemoteConfiguration;
using MelvoRio.CantWaitToLearn.Startup;
using MelvoRio.CantWaitToLearn.Storage;
using Syvovo.Demo;
using Syvovo.RuntimeAtlas;
using Syvovo.Stage;
using Syvovo.Version;
using Syvovo.Events;
using BestHTTP;
using Syvovo.InputValidators;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CantWaitToLearn.Tests
{
    public class AppServicesTests : GameTest
    {
        /// <summary>
        /// Each listener appends its own name to Calls, so the test can see which listeners ran and
        /// in what order.
        /// </summary>
        private class Ping : AbstractEvent { public readonly List<string> Calls = new List<string>(); }

        /// <summary>
        /// A second event type, used to show that dispatching a Ping never reaches Pong listeners
        /// and the other way round.
        /// </summary>
        private class Pong : AbstractEvent { }

        // A12
        [Fact]
        public void EventDispatcherCallsListenersOfTheEventTypeUntilOneStopsPropagation()
        {
            var dispatcher = Project.Resolve<IEventDispatcher>();
            var pongs = 0;
            // The three Ping listeners are kept in variables so that the same delegate instances
            // can be added twice and removed later.
            System.Action<Ping> first = e => e.Calls.Add("first");
            System.Action<Ping> stopper = e => { e.Calls.Add("stopper"); e.StopPropagation(); };
            System.Action<Ping> last = e => e.Calls.Add("last");
            // The first add returns true. Adding the same delegate again returns false, so a
            // duplicate registration is refused rather than stored twice.
            Assert.True(dispatcher.AddEventListener(first));
            Assert.False(dispatcher.AddEventListener(first));
            dispatcher.AddEventListener(stopper);
            dispatcher.AddEventListener(last);
            // Counts Pong dispatches. The count must stay at 0 while only Pings are sent.
            dispatcher.AddEventListener<Pong>(_ => pongs++);

            var ping = new Ping();
            // Listeners run in the order they were added: first, then stopper. Stopper calls
            // StopPropagation, so last never runs and the event ends up marked as cancelled.
            dispatcher.DispatchEvent(ping);
            Assert.Equal(new[] { "first", "stopper" }, ping.Calls);
            Assert.True(ping.IsCancelled);
            Assert.Equal(0, pongs);

            // RemoveEventListener returns true for a registered delegate. Once stopper is gone,
            // the next Ping passes through first and then last.
            Assert.True(dispatcher.RemoveEventListener(stopper));
            var again = new Ping();
            dispatcher.DispatchEvent(again);
            Assert.Equal(new[] { "first", "last" }, again.Calls);

            dispatcher.DispatchEvent(new Pong());
            Assert.Equal(1, pongs);
            // RemoveAllEventListeners clears only the Ping listeners. The Pong listener stays, as
            // the following HasEventListener checks show.
            Assert.True(dispatcher.RemoveAllEventListeners<Ping>());
            Assert.False(dispatcher.HasEventListener<Ping>());
            Assert.True(dispatcher.HasEventListener<Pong>());
        }

        // A15
        [Fact]
        public void InputValidatorsRejectCharactersTheFieldDoesNotAllow()
        {
            // Builds an InputField with validator T on the same GameObject. It then feeds each
            // character through onValidateInput, as typing would, and appends only characters that
            // are not mapped to '\0'. The final text is returned.
            string Type<T>(string typed) where T : AbstractInputValidator
            {
                var go = new GameObject(typeof(T).Name);
                var field = go.AddComponent<InputField>();
                go.AddComponent<T>();
                // One frame passes before typing, so the validator's start-up code runs before the
                // first character arrives.
                Frames(1);
                foreach (var c in typed)
                {
                    var accepted = field.onValidateInput(field.text, field.text.Length, c);
                    // A result of '\0' means the character was refused, so nothing is appended.
                    if (accepted != '\0') field.text += accepted;
                    Frames(1);
                }
                return field.text;
            }

            // The minus, the letter and the dot are refused, which leaves only the digits 1 and 2.
            Assert.Equal("12", Type<NonNegativeIntegerInputValidator>("-1a2."));
            // Letters, digits and spaces survive. The exclamation and question marks are dropped.
            Assert.Equal("Ab 3", Type<AlphaNumericWithSpacesInputValidator>("A!b 3?"));
            // The expected text has its one dash after the first five digits. The dash typed after
            // the first digit and the letter x are not kept where they were typed.
            Assert.Equal("12345-6", Type<ProductKey5x5InputValidator>("1-2345x6"));
        }

        // A16
        [Fact]
        public void MathHelperGeneratesEquationsThatFollowTheRules()
        {
            var helper = new MathHelper();
            var noCarry = new EquationSettings(allowZeros: false, allowCarryOverOrBorrowing: false, minValue: 1, maxValue: 99);
            // The equations are random, so fifty rounds are drawn. Each round checks the 1..99
            // range and the no-carry or no-borrow rule on both a sum and a difference.
            for (var i = 0; i < 50; i++)
            {
                var sum = helper.GenerateEquation(EquationOperator.plus, noCarry);
                Assert.InRange(sum.GetAnswer(), 1, 99);
                Assert.False(MathHelper.HasCarryOver(sum.Numbers[0], sum.Numbers[1]));
                var difference = helper.GenerateEquation(EquationOperator.minus, noCarry);
                Assert.InRange(difference.GetAnswer(), 1, 99);
                Assert.False(MathHelper.HasBorrowing(difference.Numbers[0], difference.Numbers[1]));
            }

            var equations = new List<EquationData>
            {
                new EquationData { FirstOperand = 2, OperatorSymbol = "x", SecondOperand = 3 },
                new EquationData { FirstOperand = 4, OperatorSymbol = "x", SecondOperand = 5 },
                new EquationData { FirstOperand = 6, OperatorSymbol = "x", SecondOperand = 7 },
            };
            // With useCustomEquation set, equations come from the given list. Three draws from a
            // three-item list return each item once, so sorting the answers gives 2·3, 4·5 and
            // 6·7.
            var custom = new EquationSettings(useCustomEquation: true, equations: equations);
            var round = Enumerable.Range(0, 3).Select(_ => helper.GenerateEquation(EquationOperator.multiply, custom).GetAnswer()).ToList();
            // The answers are sorted before comparing because the draw order is not fixed.
            Assert.Equal(new[] { 6f, 20f, 42f }, round.OrderBy(a => a));

            // An equation listed twice is asked twice in a round.
            var repeated = new EquationSettings(useCustomEquation: true, equations: new List<EquationData>
            {
                new EquationData { FirstOperand = 2, OperatorSymbol = "x", SecondOperand = 3 },
                new EquationData { FirstOperand = 2, OperatorSymbol = "x", SecondOperand = 3 },
                new EquationData { FirstOperand = 4, OperatorSymbol = "x", SecondOperand = 5 },
            });
            round = Enumerable.Range(0, 3).Select(_ => helper.GenerateEquation(EquationOperator.multiply, repeated).GetAnswer()).ToList();
            // The duplicated 2·3 yields 6 twice, and 4·5 yields 20 once.
            Assert.Equal(new[] { 6f, 6f, 20f }, round.OrderBy(a => a));

            // Asks for four answers with arguments 1, 10 and 7. The result must contain 7 exactly
            // once and hold four distinct values.
            var answers = helper.GetListOfRandomAnswers(4, 1, 10, 7);
            Assert.Single(answers, 7);
            Assert.Equal(4, answers.Distinct().Count());
        }

        // A16
        [Fact]
        public void EntryEquationAnswersFollowPrecedenceAndBrackets()
        {
            // Multiplication binds first: 2 + 3·4 = 14, not (2 + 3)·4 = 20.
            Assert.Equal(14f, new EntryEquation(new[] { 2, 3, 4 }, new[] { EquationOperator.plus, EquationOperator.multiply }).GetAnswer());
            // Division is done in floating point: 7 / 2 gives 3.5, not 3.
            Assert.Equal(3.5f, new EntryEquation(7, EquationOperator.divide, 2).GetAnswer());
            // 9 − 1 + 3 = 11. The trailing equals operator does not change the answer.
            Assert.Equal(11f, new EntryEquation(new[] { 9, 1, 3 }, new[] { EquationOperator.minus, EquationOperator.plus, EquationOperator.equals }).GetAnswer());
            // With null settings, a non-integer quotient (3.5) and a negative difference (3 − 5)
            // are both not allowed.
            Assert.False(new EntryEquation(7, EquationOperator.divide, 2).IsEquationAllowed(null));
            Assert.False(new EntryEquation(3, EquationOperator.minus, 5).IsEquationAllowed(null));
            // 27 + 15 is refused while 23 + 15 is accepted. The two differ in that 7 + 5 carries
            // into the tens and 3 + 5 does not.
            Assert.False(new EntryEquation(27, EquationOperator.plus, 15).IsEquationAllowed(null));
            Assert.True(new EntryEquation(23, EquationOperator.plus, 15).IsEquationAllowed(null));
        }

        // A17
        [Fact]
        public void ColorAssignerTintsAnswersWithTheProgrammeColoursOfItsCategory()
        {
            var provider = Project.Resolve<RuntimeColorProvider>();
            // The colours are given as CSS-style rgba strings. Their Description works as the
            // category that the assigner filters on.
            Await(provider.AddColors(new List<ColorReference>
            {
                new ColorReference { Id = "red", Description = "Gradients", Color = "rgba(255, 0, 0, 1)" },
                new ColorReference { Id = "blue", Description = "Gradients", Color = "rgba(0, 0, 255, 0.5)" },
                new ColorReference { Id = "grey", Description = "Background", Color = "rgba(128, 128, 128, 1)" },
            }));
            // The rgb channels are scaled from 0–255 to 0–1, and alpha is kept as written, so the
            // blue entry becomes (0, 0, 1, 0.5).
            Assert.Equal(new Color(0, 0, 1, 0.5f), provider.GetColorEntryById("blue").GetColor());
            // An unknown id returns null rather than throwing.
            Assert.Null(provider.GetColorEntryById("green"));

            var assigner = new GameObject("Answers").AddComponent<ColorAssigner>();
            // The assigner is created with AddComponent, not by the container, so Project.Inject
            // fills its dependencies before use.
            Project.Inject(assigner);
            assigner.SequentialColors = true;
            var images = Enumerable.Range(0, 3).Select(i =>
            {
                var answer = new GameObject("Answer" + i);
                answer.transform.SetParent(assigner.transform);
                // Each answer is parented under the assigner and registered before its Image is
                // added. AssignColors then tints the Images.
                assigner.AddAnswerGameObject(answer);
                return answer.AddComponent<Image>();
            }).ToList();
            Await(assigner.AssignColors());

            // Only the two entries described as Gradients are used, in order, and the third answer
            // wraps back to the first. The Background grey never appears.
            Assert.Equal(new[] { Color.red, new Color(0, 0, 1, 0.5f), Color.red }, images.Select(i => i.color));
        }
    

        // A14
        [Fact]
        public void RuntimeAtlasPacksTexturesLargestFirstIntoPagesOfSprites()
        {
            Texture2D Tex(string name, int size) => new Texture2D(size, size) { name = name };
            var textures = new[] { Tex("small", 32), Tex("big", 128), Tex("left", 64), Tex("right", 64) };
            // The 128 texture fills page-0 by itself. The two 64 textures and the 32 one share
            // page-1 in descending size, and the tied 64s keep their input order.
            var manifests = new OrderedTryFillEachAtlasPageStrategy().GenerateAtlasPagesManifests(textures, 128, 0).ToList();
            Assert.Equal(new[] { "page-0", "page-1" }, manifests.Select(m => m.id));
            Assert.Equal(new[] { "left", "right", "small" }, manifests[1].textures.Select(t => t.name));

            // PackAtlasPages turns each manifest into one atlas texture holding a sprite per
            // source texture.
            var pages = new RuntimeAtlasTextureGenerator(128, 0).PackAtlasPages(manifests).ToList();
            Assert.Equal("big", pages[0].sprites.Single().name);
            Assert.Equal(new[] { "left", "right", "small" }, pages[1].sprites.Select(sp => sp.name));
            // The sprite widths equal the source sizes, so textures are placed without scaling.
            Assert.Equal(new[] { 64f, 64f, 32f }, pages[1].sprites.Select(sp => sp.rect.width));
            Assert.All(pages[1].sprites, sp => Assert.Same(pages[1].atlasTexture, sp.texture));
            // Three distinct rect positions show that no two sprites on page-1 share an origin.
            Assert.Equal(3, pages[1].sprites.Select(sp => sp.rect.position).Distinct().Count());
        }

        // A11
        [Fact]
        public void AppSettingsAreLoadedFromTheDevelopmentResources()
        {
            // These values come from the development resources this test setup loads. Version
            // 1.0.0 compares greater than 0.9.9.
            Assert.True(Project.Resolve<AppStage>().IsDevelopment);
            Assert.False(Project.Resolve<DemoMode>().IsDemo);
            var version = Project.Resolve<AppVersion>();
            Assert.Equal("1.0.0", version.GetVersionString());
            Assert.True(version.CompareTo("0.9.9") > 0);
            var flags = Project.Resolve<FeatureFlags>();
            // Trimming the trailing slash and then adding one makes the expectation hold whether
            // or not BaseUrl already ends in '/'.
            Assert.Equal(Server.BaseUrl.TrimEnd('/') + "/", flags.GoogleApiBaseUrl);
            Assert.True(flags.EnableQuickPlay);
        }

        // A9
        [Fact]
        public void WebRequestClassifiesSuccessErrorResponseAndNetworkIssue()
        {
            // Builds a GET request for the URL and waits for Send to finish, so the result fields
            // can be read right away.
            WebRequest Send(string url)
            {
                var request = new WebRequest(new System.Uri(url), HTTPMethods.Get);
                Await(request.Send());
                return request;
            }

            // The served file gives Success/200 and an unknown path gives ErrorResponse/404. A
            // refused connection on port 1 gives NetworkIssue with status code 0, because no HTTP
            // response arrived.
            var ok = Send(Server.BaseUrl + "/content/app-config.json");
            Assert.Equal(WebRequest.ResultStateType.Success, ok.ResultState);
            Assert.Equal(200, ok.ResultStatusCode);
            var missing = Send(Server.BaseUrl + "/content/no-such-file.json");
            Assert.Equal(WebRequest.ResultStateType.ErrorResponse, missing.ResultState);
            Assert.Equal(404, missing.ResultStatusCode);
            var refused = Send("http://127.0.0.1:1/");
            Assert.Equal(WebRequest.ResultStateType.NetworkIssue, refused.ResultState);
            Assert.Equal(0, refused.ResultStatusCode);
        }
    

        /// <summary>
        /// A plain payload type, serialized to JSON on upload and deserialized on read.
        /// </summary>
        private class Blob { public string Name; public int Stars; }

        // A8
        [Fact]
        public void AzureStorageUploadsASignedJsonBlobAndReadsItBack()
        {
            var storage = Project.Resolve<AzureContainerStorageService>();
            // Initialize runs before any upload or read.
            storage.Initialize();
            // A fresh container name on each run keeps blobs from earlier runs out of the reads.
            var container = "progress-" + System.Guid.NewGuid().ToString("N");
            Await(storage.UploadObjectToAzureBlobStorage(new Blob { Name = "Mia", Stars = 3 }, container, "mia.json"));

            var read = Await(storage.RetrieveObjectFromAzureBlobStorage<Blob>(container, "mia.json"));
            Assert.Equal("Mia", read.Name);
            Assert.Equal(3, read.Stars);
            // Reading a blob that was never uploaded returns null rather than throwing.
            Assert.Null(Await(storage.RetrieveObjectFromAzureBlobStorage<Blob>(container, "nobody.json")));
        }
    

        // A5
        [Fact]
        public void FetchAppLocalizationLoadsAndSavesTheServerTexts()
        {
            // The remote configuration is fetched before the localization command runs; the test
            // keeps that order.
            Await(Project.Resolve<IRemoteConfigurationController>().FetchConfig());
            var localization = Project.Resolve<LocalizationProvider>();

            // Project.Instantiate creates the command with its dependencies injected.
            Await(Project.Instantiate<FetchAppLocalizationCommand>().Execute());

            Assert.Equal("Something went wrong", localization.GetText("generic-error-title"));
            // The fetched texts are also written to AppLocalizationFileName inside
            // AppLocalizationDirectory. The test checks that the key appears in that file.
            var saved = System.IO.Path.Combine(localization.AppLocalizationDirectory, LocalizationProvider.AppLocalizationFileName);
            Assert.Contains("generic-error-title", System.IO.File.ReadAllText(saved));
        }
    }
}
