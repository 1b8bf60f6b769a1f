// Scene data of the math mini-game scenes (F1-F12): in-scene templates, answer grids, answer slots, columns, the
// in-a-row board and the word problems' slots.
using System.Linq;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Interactions.MG1000a;
using MelvoRio.CantWaitToLearn.Interactions.MG1000b;
using MelvoRio.CantWaitToLearn.Interactions.MG1000c;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;
using MelvoRio.CantWaitToLearn.Interactions.MG15010;
using MelvoRio.CantWaitToLearn.Interactions.MG15020;
using MelvoRio.CantWaitToLearn.Interactions.MG15030;
using MelvoRio.CantWaitToLearn.Interactions.MG16000;
using MelvoRio.CantWaitToLearn.Interactions.MG22000;
using MelvoRio.CantWaitToLearn.Interactions.MG3000;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CantWaitToLearn.Host
{
    public static partial class SceneData
    {
        private static void MathGames()
        {
            // Answer buttons and pictures are templates in the game's scene: their clones go beside them.
            Holds<MG1000aInteractionView>(view =>
            {
                Template<Image>(view, "objectiveImagePrefab");
                Template<NumberAnswerButton>(view, "numberAnswerButtonPrefab");
            });
            Holds<MG1000cInteractionView>(view => Template<NumberAnswerButton>(view, "numberAnswerButtonPrefab"));
            Holds<MG16000InteractionView>(view =>
            {
                Template<Image>(view, "leftEquationImagePrefab");
                Template<Image>(view, "rightEquationImagePrefab");
                Template<NumberAnswerButton>(view, "numberAnswerButtonPrefab");
            });
            Holds<NumberAnswerButton>(button => Has<ButtonPosNegFeedback>(button));

            // MG1000b: three answer groups, each a button whose first child is its picture template.
            Holds<MG1000bInteractionView>(view => Set(view, "answerGrids", Enumerable.Range(0, 3).Select(i =>
            {
                var grid = Child<GridLayoutGroup>(view, "Answer" + i);
                Has<Image>(grid);
                Has<Button>(grid);
                Has<ButtonPosNegFeedback>(grid);
                Child<Image>(grid, "Item").transform.SetSiblingIndex(0);
                return grid;
            }).ToArray()));

            // Answer slots: a grid with feedback; its slot template is its child, an image with feedback that
            // can fly as a carried digit.
            Holds<SingleDigitAnswerSlotGroup>(group =>
            {
                Has<GridLayoutGroup>(group);
                Has<Image>(group);
                Has<ButtonPosNegFeedback>(group);
                Template<SingleDigitAnswerSlot>(group, "slotPrefab", group);
            });
            Holds<SingleDigitAnswerSlot>(slot =>
            {
                Has<Image>(slot);
                Has<ButtonPosNegFeedback>(slot);
                Has<AnimatedCarryOver>(slot);
            });

            // Vertical sums: the column is a template in the scene; MG15030 clones it into the holders of its three
            // sections (two multiplications, the addition).
            Holds<MG15000InteractionView>(view => Template<VerticalEquationSingleColumn>(view, "columnPrefab"));
            Holds<MG15010InteractionView>(view => Template<VerticalEquationSingleColumn>(view, "columnPrefab"));
            Holds<MG15020InteractionView>(view => Template<VerticalEquationMultipleColumn>(view, "columnPrefab"));
            Holds<MG15030InteractionView>(view =>
            {
                Template<VerticalEquationMultipleColumn>(view, "columnPrefab");
                Set(view, "columnHolders", Enumerable.Range(0, 3).Select(i => Child<RectTransform>(view, "Section" + i)).Cast<Transform>().ToList());
            });
            // MG15010: the borrow button shows in its wrapper.
            Holds<VerticalEquationSingleColumn>(column => Field<Button>(column, "borrowButton").transform
                .SetParent(Field<GameObject>(column, "borrowButtonWrapper").transform, false));
            Holds<VerticalEquationMultipleColumn>(column => Has<TextMeshProUGUI>(Field<GameObject>(column, "multipleDigit")));

            // In a row: the cell template sits in the board's grid, on the game's canvas.
            Holds<InARowInteractionView>(view =>
            {
                Has<Canvas>(view);
                Template<EquationsGridCellView>(view, "equationsGridCellPrefab", Child<GridLayoutGroup>(view, "Board"));
            });
            Holds<EquationsGridCellView>(cell => Has<ButtonPosNegFeedback>(cell));

            Holds<WordProblemInteractionView>(WordProblem);
            Holds<MG3020InteractionView>(WordProblem);
            // A word problem's slot: its background (with the counter icon) and its character first, then the
            // counter's bubble holding its text.
            Holds<MultipleDragAndDropSlot>(slot =>
            {
                Child<RectTransform>(slot, "Background").SetSiblingIndex(0);
                Child<TextMeshProUGUI>(slot.transform.GetChild(0), "Icon");
                Child<RectTransform>(slot, "Character").SetSiblingIndex(1);
                Field<TMP_Text>(slot, "bubbleText").transform.SetParent(Child<RectTransform>(slot, "Bubble"), false);
            });
        }

        /// <summary>A word problem on its canvas: the item template, the source and destination slots far apart
        /// (the first phase's animation moves their characters).</summary>
        private static void WordProblem(Component view)
        {
            Has<Canvas>(view);
            Template<DragAndDropAnswer>(view, "draggablePrefab");
            var slots = new[] { new Vector2(-500, -300), new Vector2(500, 300) }.Select(position =>
            {
                var slot = Child<MultipleDragAndDropSlot>(view, "Slot");
                slot.transform.position = position;
                ((RectTransform)slot.transform).sizeDelta = new Vector2(300, 300);
                return slot;
            }).ToList();
            Set(view, "slots", slots);
            var phaseOne = Field<AnimatedPhaseOneSubview>(view, "phaseOneSubview");
            Set(phaseOne, "sourceSlot", slots[0].transform);
            Set(phaseOne, "destinationSlot", slots[1].transform);
        }
    }
}
