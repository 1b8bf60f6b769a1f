// Scene data of the reading mini-games (G1-G10): the answer and slot prefabs' parts, the slots and answers laid out
// in the scenes, the typing keyboard's keys and the traceable letters.
using System.Linq;
using BezierSolution;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Fonts;
using MelvoRio.CantWaitToLearn.Interactions.RMG31;
using MelvoRio.CantWaitToLearn.Interactions.RMG35;
using MelvoRio.CantWaitToLearn.Interactions.RMG40;
using MelvoRio.CantWaitToLearn.Interactions.RMG440;
using MelvoRio.CantWaitToLearn.Interactions.RMG460;
using MelvoRio.CantWaitToLearn.Interactions.RMG591;
using MelvoRio.CantWaitToLearn.Interactions.RMG600;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Interactions.Shared.ReadingMiniGames;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;
using MelvoRio.CantWaitToLearn.Interactions.TypingInteraction;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace CantWaitToLearn.Host
{
    public static partial class SceneData
    {
        private const string Alphabet = "abcdefghijklmnopqrstuvwxyz";

        private static void ReadingGames()
        {
            // G1 and G9: the answers are draggable, laid out in a row; the view lies on a canvas.
            Holds<RMG31InteractionInteractionView>(view => DragAnswersInARow(view, Field<RMG31DragAndDropAnswer>(view, "answerPrefab")));
            Holds<SimpleSoundMatchInteractionView>(view => DragAnswersInARow(view, Field<SimpleSoundMatchAnswer>(view, "answerPrefab")));

            // G2: as G1, and the slots' row lays out one slot per sound, each slot with its sound button.
            Holds<RMG35InteractionView>(view =>
            {
                DragAnswersInARow(view, Field<RMG35DragAndDropAnswer>(view, "answerPrefab"));
                Child<SoundButton>(Field<DragAndDropSlot>(view, "slotPrefab"), "Sound");
                var slotsRow = Field<Transform>(view, "slotsContainer");
                ((RectTransform)slotsRow).sizeDelta = new Vector2(800, 200);
                Has<HorizontalLayoutGroup>(slotsRow).spacing = 50;
            });

            // G3: three word-and-slot pairs side by side (the word label beside its slot) and a picture for each: the game
            // matches three words unless its data asks for fewer.
            Holds<RMG40InteractionView>(view =>
            {
                Has<Canvas>(view);
                var answers = Field<Transform>(view, "answersContainer");
                Set(view, "slots", Enumerable.Range(0, 3).Select(i =>
                {
                    var pair = LaidOut(Child<RectTransform>(view, "Pair" + i), i, 300);
                    Child<TextMeshProUGUI>(pair, "Word");
                    return Child<DragAndDropSlot>(pair, "Slot");
                }).ToList());
                Set(view, "answers", Enumerable.Range(0, 3).Select(i => LaidOut(Child<DragAndDropAnswer>(answers, "Picture" + i), i)).ToList());
            });

            // G4: the clickable prefab is a picture with its sound; feedback shows on the background.
            Holds<RMG440InteractionView>(view =>
            {
                Has<Clickable>(Field<GameObject>(view, "clickablePrefab"));
                Has<ButtonPosNegFeedback>(Field<Image>(view, "backgroundImage"));
            });

            // G5: the collection holds every letter in both cases.
            Holds<RMG460InteractionView>(view => Has<Canvas>(view));
            Holds<TraceableLettersCollection>(collection => collection.TraceableLetters =
                Alphabet.SelectMany(c => new[] { c, char.ToUpperInvariant(c) }).Select(LetterPrefab).ToList());

            // G6: three word slots side by side (the most words the game takes), each with its gap, picture and sound (an
            // image the picture takes the place of), and a sound tile for each.
            Holds<RMG591InteractionView>(view =>
            {
                Has<Canvas>(view);
                var answers = Field<Transform>(view, "answersContainer");
                Set(view, "slots", Enumerable.Range(0, 3).Select(i =>
                {
                    var slot = LaidOut(Child<DragAndDropSlot>(view, "Slot" + i), i, 300);
                    Has<Image>(Field<GameObject>(Has<RMG591Slot>(slot), "helperAudioContainer"));
                    return slot;
                }).ToList());
                Set(view, "answers", Enumerable.Range(0, 3).Select(i =>
                {
                    var answer = LaidOut(Child<DragAndDropAnswer>(answers, "Sound" + i), i);
                    Has<RMG591Answer>(answer);
                    return answer;
                }).ToList());
            });

            // G7: ten places for letter tiles in two rows; a tile is a button with feedback and a letter in a font.
            Holds<RMG600InteractionView>(view =>
            {
                var positions = Field<RectTransform>(view, "answerPositions");
                for (var i = 0; i < 10; i++)
                    Child<RectTransform>(positions, "Position" + i).anchoredPosition = new Vector2(250 * (i % 5) - 500, i < 5 ? 150 : -150);
                var tile = Field<GameObject>(view, "answerPrefab");
                Has<Image>(tile);
                Has<Button>(tile);
                Has<ButtonPosNegFeedback>(tile);
                Has<FontUpdater>(Field<TextMeshProUGUI>(Has<RMG600Answer>(tile), "text"));
            });

            // G10: the target's sound button is a button; the typed text sits in an input box with feedback.
            Holds<TypingInteractionView>(view =>
            {
                Set(view.TargetSoundButton, "button", Has<Button>(view.TargetSoundButton));
                var box = Child<ButtonPosNegFeedback>(view, "Input");
                view.InputText.transform.SetParent(box.transform, false);
                view.fakeCaret.transform.SetParent(box.transform, false);
            });

            // The keyboard's letter keys, each telling the keyboard its character.
            Holds<KeyboardView>(keyboard =>
            {
                foreach (var character in Alphabet)
                {
                    var key = new GameObject("Key " + character, typeof(RectTransform)).AddComponent<KeyButton>();
                    key.transform.SetParent(keyboard.transform, false);
                    Set(key, "character", character);
                    Set(key, "keyboard", keyboard);
                    Set(key, "button", Has<Button>(key));
                    Placeholders.Fill(key);
                }
            });
        }

        /// <summary>The view lies on a canvas; its answer prefab is draggable with feedback, laid out in a row.</summary>
        private static void DragAnswersInARow(Component view, Component answerPrefab)
        {
            Has<Canvas>(view);
            Has<DragAndDropAnswer>(answerPrefab);
            Has<ButtonPosNegFeedback>(answerPrefab);
            Has<HorizontalLayoutGroup>(Field<Transform>(view, "answersContainer"));
        }

        /// <summary>The i-th of three objects side by side, at the height given.</summary>
        private static T LaidOut<T>(T placed, int i, float y = 0) where T : Component
        {
            placed.transform.localPosition = new Vector3(400 * i - 400, y);
            return placed;
        }

        /// <summary>A letter prefab: its strokes under its first child (here one, down the letter's middle), each a line
        /// drawn along a spline from the line's own position (where the pen starts), the pen that traces them and the
        /// outline that shows feedback.</summary>
        private static TraceableLetter LetterPrefab(char character)
        {
            var letter = Placeholders.MakePrefab(typeof(GameObject), "Letter " + character);
            var stroke = Child<TraceableLetterPart>(Child<RectTransform>(letter.transform, "Parts"), "Stroke");
            var line = Child<UILineRenderer>(stroke, "Line");
            line.transform.localPosition = new Vector3(0, 100);
            var spline = Field<BezierSpline>(Has<BezierUILineRenderer>(line), "m_spline");
            foreach (var y in new[] { 0, -200 })
                Child<BezierPoint>(spline, "Point").transform.localPosition = new Vector3(0, y);
            var traceable = Has<TraceableLetter>(letter);
            Set(traceable, "character", character);
            Has<Image>(Field<DraggableAlongBezierController>(traceable, "sharedDraggable"));
            Has<ButtonPosNegFeedback>(Field<Image>(traceable, "letterOutlineImage"));
            return traceable;
        }
    }
}
