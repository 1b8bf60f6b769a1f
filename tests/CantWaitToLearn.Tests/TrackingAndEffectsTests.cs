/*
 * Tests two groups of game behaviour. The first is the xAPI path: a learner event dispatched on
 * the shared event dispatcher becomes a statement in the test server's LRS, or, while the device
 * is unreachable, a queued request file on disk. The tracking service's listener lifecycle is
 * tested alongside it. The second group is small UI effect components, built on bare GameObjects
 * and driven frame by frame. The xAPI tests need SignInConsentingLearnerWithXapi to run first,
 * because it logs in a consenting learner and initialises the xAPI service before any event is
 * sent. The effect tests set serialized fields by reflection and advance time with RunSeconds,
 * which counts 60 frames per second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MelvoRio.CantWaitToLearn.Analytics;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.ExperienceApi.Controller;
using MelvoRio.CantWaitToLearn.ExperienceApi.Events;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Syvovo.Events;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CantWaitToLearn.Tests
{
    public class TrackingAndEffectsTests : GameTest
    {
        /// <summary>
        /// What startup does before tracking: fetch the remote config, fill the programme library, sign in
        /// a learner who gave consent, initialise the xAPI service and pick the math programme.
        /// </summary>
        private static void SignInConsentingLearnerWithXapi()
        {
            var math = ServerProgramme("ua-uk-math");

            // The user provider is initialised before the builder makes an account, and the new
            // profile must be visible to it before LogInAs is called with its guid.
            var users = Project.Resolve<IUserDataProvider>();
            Await(users.Initialize());
            var builder = Project.Resolve<AccountBuilder>();
            builder.StartNewAccount();
            builder.SetUsername("Ada");
            builder.SetDataCollectionConsent(true);
            var guid = Await(builder.CreateAccount());
            Assert.True(RunUntil(() => users.GetUserProfileByPlayerGuid(guid) != null, 600));
            Await(Project.Resolve<IUserService>().LogInAs(guid));

            // xAPI is initialised only after the login and before the programme is picked, so
            // statements go to the math programme's LRS for a signed-in learner.
            Await(Project.Resolve<IExperienceApiService>().Initialize());
            Project.Resolve<ProgrammeLibrary>().SetCurrentProgramme(math);
        }

        private static void DispatchStartedBubble(string bubbleId) =>
            Project.Resolve<IEventDispatcher>().DispatchEvent(new LearnerStartedBubbleEvent { BubbleId = bubbleId, BubbleType = "exercise" });

        [Fact]
        public void LearnerEventBecomesStatementInProgrammeLrs()
        {
            SignInConsentingLearnerWithXapi();
            // A fresh guid makes the bubble id unique, so a statement left in the LRS by another
            // test cannot satisfy the search.
            var bubble = "bubble-" + Guid.NewGuid().ToString("N");

            DispatchStartedBubble(bubble);

            Assert.True(RunUntil(() => Server.Lrs.Statements("math").Any(s => s.ToJsonString().Contains(bubble)), 3000));
            // The statement is serialised to JSON only to find the bubble id in it; the verb is
            // then read from the parsed node.
            var statement = Server.Lrs.Statements("math").First(s => s.ToJsonString().Contains(bubble));
            Assert.Equal("http://activitystrea.ms/schema/1.0/start", (string)statement["verb"]["id"]);
        }

        [Fact]
        public void StatementThatCannotBeSentOfflineIsQueuedOnDisk()
        {
            SignInConsentingLearnerWithXapi();
            var bubble = "bubble-" + Guid.NewGuid().ToString("N");
            // With reachability set to none, the statement cannot go to the LRS and is expected in
            // a requests_ file under the content cache's xapi folder.
            Application.internetReachability = NetworkReachability.NotReachable;
            try
            {
                DispatchStartedBubble(bubble);
                var folder = Path.Combine(PersistentContentService.CachePath, "xapi");
                Assert.True(RunUntil(() => Directory.Exists(folder) &&
                    Directory.GetFiles(folder, "requests_*").Any(f => File.ReadAllText(f).Contains(bubble)), 600));
            }
            finally
            {
                // Reachability is restored in finally so that a failed assertion does not leave
                // later tests offline.
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            }
            // Checked after reconnecting: the queued statement has not reached the LRS by then.
            Assert.DoesNotContain(Server.Lrs.Statements("math"), s => s.ToJsonString().Contains(bubble));
        }

        [Fact]
        public void TrackingServiceListensToTrackingEventsUntilDisposed()
        {
            var dispatcher = Project.Resolve<IEventDispatcher>();
            var tracking = Project.Resolve<TrackingService>();
            // The listeners are already in place once the service is resolved, before any event is
            // sent.
            Assert.True(dispatcher.HasEventListener<TrackScreenEvent>());
            Assert.True(dispatcher.HasEventListener<TrackCustomEvent>());
            Assert.True(dispatcher.HasEventListener<ExerciseStartedTrackEvent>());
            // An event is handled once before disposal, so Dispose is tested on a service that has
            // run.
            dispatcher.DispatchEvent(new TrackScreenEvent("Programme"));

            tracking.Dispose();

            // Dispose removes the listeners for all three event types, not just one.
            Assert.False(dispatcher.HasEventListener<TrackScreenEvent>());
            Assert.False(dispatcher.HasEventListener<TrackCustomEvent>());
            Assert.False(dispatcher.HasEventListener<ExerciseStartedTrackEvent>());
        }

        /// <summary>Sets a serialized field as the scene or prefab would.</summary>
        private static void Serialized(object component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);

        /// <summary>
        /// Assumes 60 frames per second and rounds up, so 0.5 s runs 30 frames and 1.5 s runs 90.
        /// </summary>
        private static void RunSeconds(float seconds) => Frames((int)Math.Ceiling(seconds * 60));

        [Fact]
        public void PulseLoopsBetweenPunchScaleAndOne()
        {
            var go = new GameObject("pulse");
            // The object is inactive while the fields are set, so the component first runs with a
            // punch scale of 2 and a duration of 0.5 s.
            go.SetActive(false);
            var pulse = go.AddComponent<Pulse>();
            Serialized(pulse, "punchScale", new Vector3(2, 2, 2));
            Serialized(pulse, "punchDuration", 0.5f);
            go.SetActive(true);

            // One frame lets the component start before time is counted. Each half second then
            // moves the scale to the other end: 2, then 1, then 2 again, within a small tolerance.
            Frames(1);
            RunSeconds(0.5f);
            Assert.InRange(go.transform.localScale.x, 1.9f, 2.01f);
            RunSeconds(0.5f);
            Assert.InRange(go.transform.localScale.x, 0.99f, 1.1f);
            RunSeconds(0.5f);
            Assert.InRange(go.transform.localScale.x, 1.9f, 2.01f);
        }

        [Fact]
        public void PopUpAnimationHidesThenPopsInAndPopsDownWithCallback()
        {
            var go = new GameObject("popup");
            go.AddComponent<PopUpAnimation>();

            Frames(1);
            // After one frame the popup is already at zero scale, hidden before it grows.
            Assert.Equal(Vector3.zero, go.transform.localScale);
            // Waits 1.9 s in all, after which the scale has settled at 1 to two decimals.
            RunSeconds(0.25f + 0.15f + 1.4f + 0.1f);
            Assert.Equal(1f, go.transform.localScale.x, 2);

            var done = false;
            go.GetComponent<PopUpAnimation>().PopDown(0.25f, () => done = true);
            // 0.3 s is longer than the 0.25 s pop-down, so the callback has run and the scale is
            // 0.
            RunSeconds(0.3f);
            Assert.True(done);
            Assert.Equal(0f, go.transform.localScale.x, 3);
        }

        [Fact]
        public void LoadingIconSwingsWithinRotationOffset()
        {
            var go = new GameObject("loading");
            go.AddComponent<LoadingIconAnimation>();

            var angles = new List<float>();
            // 480 frames are eight seconds at 60 fps, long enough for several swings.
            for (var i = 0; i < 480; i++)
            {
                Frames(1);
                // DeltaAngle maps the z angle into -180 to 180, so 330 degrees reads as -30 and
                // the swing is measured on both sides of zero.
                angles.Add(Mathf.DeltaAngle(0, go.transform.eulerAngles.z));
            }

            Assert.InRange(angles.Max(), 29f, 30.01f);
            Assert.InRange(angles.Min(), -30.01f, -29f);
        }

        [Fact]
        public void FrameAnimatorShowsEachSpriteOnceThenHidesImage()
        {
            var go = new GameObject("frames");
            // Kept inactive until the sprites, duration and flags are set, so the animator first
            // runs with this setup.
            go.SetActive(false);
            var image = go.AddComponent<Image>();
            var animator = go.AddComponent<FrameAnimator>();
            var sprites = Enumerable.Range(0, 3).Select(_ => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero)).ToArray();
            animator.lineSprite = sprites;
            animator.loop = false;
            animator.animDuration = 0.1f;
            animator.parentGameObject = go;
            animator.deactivateAfterPlay = true;
            go.SetActive(true);

            // The first sprite is shown as soon as the object is activated, and each 0.1 s
            // advances one sprite.
            Assert.Same(sprites[0], image.sprite);
            RunSeconds(0.1f);
            Assert.Same(sprites[1], image.sprite);
            RunSeconds(0.1f);
            Assert.Same(sprites[2], image.sprite);
            Assert.True(image.enabled);
            // 0.15 s after the last sprite, the image is disabled and, with deactivateAfterPlay,
            // the parent object too.
            RunSeconds(0.15f);
            Assert.False(image.enabled);
            Assert.False(go.activeSelf);
        }

        [Fact]
        public void EvenlyRotateChildrenSpreadsChildrenAroundZ()
        {
            var wheel = new GameObject("wheel");
            wheel.AddComponent<EvenlyRotateChildren>();
            var children = Enumerable.Range(0, 4).Select(i => new GameObject("spoke" + i)).ToList();
            foreach (var child in children)
                child.transform.SetParent(wheel.transform);

            // No frames are run, so the children are spread while they are parented. With 4
            // children the angles are 360/4 = 90 apart; Repeat and Round remove negative and
            // inexact angles, and sorting drops any dependence on child order.
            var angles = children.Select(c => Mathf.Round(Mathf.Repeat(c.transform.eulerAngles.z, 360f))).OrderBy(a => a).ToArray();
            Assert.Equal(new[] { 0f, 90f, 180f, 270f }, angles);
        }

        [Fact]
        public void HandIconShowsAbovePointAndHides()
        {
            var go = new GameObject("hand");
            var hand = go.AddComponent<HandIcon>();
            Frames(1);

            // The icon is placed 30 units above the point given (y 200 gives 230) and starts at
            // zero scale, growing past 0.9 within 0.3 s.
            hand.Show(new Vector2(100, 200));
            Assert.True(hand.IsActive());
            Assert.Equal(230f, go.transform.position.y, 3);
            Assert.Equal(Vector3.zero, go.transform.localScale);
            RunSeconds(0.3f);
            Assert.True(go.transform.localScale.x > 0.9f);

            hand.Hide();
            // After Hide, 1.5 s is enough for the icon to become inactive.
            RunSeconds(1.5f);
            Assert.False(hand.IsActive());
        }
    }
}
