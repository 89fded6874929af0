/*
 * Builds one button per fill type when the popover wakes, sorting gradient buttons into normal and
 * reversed sets while the solid button stays only in the full list. UpdateColors repaints every
 * button in the brush colours, marks the current fill and shows the set that fill belongs to.
 * InvertGradients flips between the two sets. Clicking a button raises FillChanged with its fill
 * type and then hides the popover.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;

namespace UI.Popovers
{
    public class GradientPopover : PopoverScript
    {
        public delegate void FillChangedDelegate(DrawingUtils.FillType newType);

        public event FillChangedDelegate FillChanged;

        public RectTransform buttonGrid;
        public GameObject gradientButtonPrefab;

        private List<GradientButton> buttons = new List<GradientButton>();
        private List<GradientButton> gradientButtons = new List<GradientButton>();
        private List<GradientButton> reverseGradientButtons = new List<GradientButton>();

        private bool showReverseGradients = false;

        void Awake()
        {
            // Clearing the grid first leaves only the buttons built below as its children.
            buttonGrid.transform.DestroyChildren();

            Array fillTypes = Enum.GetValues(typeof(DrawingUtils.FillType));
            for (int i = 0; i < fillTypes.Length; i++)
            {
                // Each index is cast straight to a fill type, so this relies on the enum's values
                // running from zero with no gaps; values 0, 1 and 2 give three buttons.
                DrawingUtils.FillType fillType = (DrawingUtils.FillType) i;

                GameObject buttonGameObject = GameObject.Instantiate(gradientButtonPrefab);
                buttonGameObject.transform.SetParent(buttonGrid.transform, false);
                buttonGameObject.transform.localScale = Vector3.one;

                GradientButton button = buttonGameObject.GetComponent<GradientButton>();
                button.Init(fillType);
                button.OnClick += gradientButton_OnClick;

                // Solid is kept out of both sets, so UpdateVisibleButtons never hides it.
                if (fillType != DrawingUtils.FillType.SOLID)
                {
                    if (DrawingUtils.IsReverseFill(fillType))
                    {
                        reverseGradientButtons.Add(button);
                    }
                    else
                    {
                        gradientButtons.Add(button);
                    }
                }

                buttons.Add(button);
            }
        }

        void gradientButton_OnClick(UI.GradientButton button)
        {
            // Subscribers get the new fill before the popover deactivates itself.
            if (FillChanged != null) FillChanged(button.fillType);
            Close();
        }

        public void UpdateColors(Brush brush, DrawingUtils.FillType fillType)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].Selected = buttons[i].fillType == fillType;
                buttons[i].UpdateColors(brush);
            }

            // A reversed current fill opens on the reversed set, so the highlighted button is
            // visible.
            showReverseGradients = DrawingUtils.IsReverseFill(fillType);
            UpdateVisibleButtons();
        }

        private void UpdateVisibleButtons()
        {
            foreach (GradientButton gradientButton in gradientButtons)
            {
                gradientButton.gameObject.SetActive(!showReverseGradients);
            }
            foreach (GradientButton reverseGradientButton in reverseGradientButtons)
            {
                reverseGradientButton.gameObject.SetActive(showReverseGradients);
            }
        }

        public void InvertGradients()
        {
            // Only visibility flips; the selection and colours stay as UpdateColors last set them.
            showReverseGradients = !showReverseGradients;
            UpdateVisibleButtons();
        }

        public override void Open()
        {
            gameObject.SetActive(true);
        }

        public override void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
