using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Unity
{
    public sealed partial class ColourSelectorIMGUI
    {
        private enum ColourSelectorMode { RGB, HSV }

        /// <summary>
        /// Channel sliders run 0..255 and are scaled by 1/255 to the engine's 0..1 colour range.
        /// </summary>
        readonly SliderTextFieldCombo mRedSlider   = new SliderTextFieldCombo("255", "{0:0}", 0f, 255f);
        readonly SliderTextFieldCombo mGreenSlider = new SliderTextFieldCombo("255", "{0:0}", 0f, 255f);
        readonly SliderTextFieldCombo mBlueSlider  = new SliderTextFieldCombo("255", "{0:0}", 0f, 255f);
        readonly SliderTextFieldCombo mAlphaSlider = new SliderTextFieldCombo("255", "{0:0}", 0f, 255f);

        /// <summary>
        /// Hue runs 0..360 and saturation and brightness 0..100; each is divided back to 0..1
        /// before HSVToRGB.
        /// </summary>
        readonly SliderTextFieldCombo mHueSlider        = new SliderTextFieldCombo("360", "{0:0}", 0f, 360f);
        readonly SliderTextFieldCombo mSaturationSlider = new SliderTextFieldCombo("100", "{0:0}", 0f, 100f);
        readonly SliderTextFieldCombo mBrightnessSlider = new SliderTextFieldCombo("100", "{0:0}", 0f, 100f);

        const float kColourToSlider = 255f;
        const float kSliderToColour = 1f/255f;

        private ColourSelectorMode mCurrColourMode = ColourSelectorMode.RGB;

        private bool mFoldoutOpen = true;

        const float kTextInputWidth = 150.0f;

        private Color mSelectedColour;
        private string mHeader;
        public Color SelectedColour
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mSelectedColour;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mSelectedColour = value;

                // 255.0f/1.0f because increments of 0.00001 are mostly unnecessary.
                // Probably there is lower precision stuff displaying this slider anyway.
                mRedSlider.RealValue   = new Real(mSelectedColour.r * 255.0f);
                mGreenSlider.RealValue = new Real(mSelectedColour.g * 255.0f);
                mBlueSlider.RealValue  = new Real(mSelectedColour.b * 255.0f);
                mAlphaSlider.RealValue = new Real(mSelectedColour.a * 255.0f);

                // Every set recomputes both the RGB and HSV sliders, so both views stay in step
                // with the last colour written; a grey keeps the hue slider and a black keeps the
                // saturation slider too, since the colour holds no value for them.
                UnityEngine.Color.RGBToHSV(mSelectedColour, out float hue, out float saturation, out float brightness);
                if (saturation > 0f) mHueSlider.RealValue = new Real(hue * 360.0f);
                if (brightness > 0f) mSaturationSlider.RealValue = new Real(saturation * 100.0f);
                mBrightnessSlider.RealValue = new Real(brightness * 100.0f);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DoColourSelectorGUI()
        {
            bool dirty = false;

            using (new GUILayout.VerticalScope(GUI.skin.box))

            {
                // Each radio button reports a click, and the click marks the result dirty even
                // when the mode is unchanged.
                if (CarbonHelper.HorizontalRadioButtonGroup(ColourSelectorMode.RGB, mCurrColourMode, "RGB"))
                {
                    mCurrColourMode = ColourSelectorMode.RGB;
                    dirty = true;
                }
                if (CarbonHelper.HorizontalRadioButtonGroup(ColourSelectorMode.HSV, mCurrColourMode, "HSB"))
                {
                    mCurrColourMode = ColourSelectorMode.HSV;
                    dirty = true;
                }
                // Display only: the returned text is discarded, so typing here never changes the
                // colour.
                GUILayout.TextField("#"+ColorUtility.ToHtmlStringRGBA(mSelectedColour), GUILayout.Width(kTextInputWidth));
            }


            {
                switch (mCurrColourMode)
                {
                    case ColourSelectorMode.RGB:
                    { dirty |= DoRGBSelectorGUI(); }
                    break;

                    case ColourSelectorMode.HSV:
                    { dirty |= DoHSVSelectorGUI(); }
                    break;
                }
            }

            return dirty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DoRGBSelectorGUI()
        {
            bool dirty = false;

            // Edits go to a copy and are written back once, so the HSV sliders are recomputed a
            // single time.
            Color reset = SelectedColour;

            if (DoColourSlider(mRedSlider, out float red))
            {
                // Example: slider 128 gives 128/255, about 0.502.
                reset.r = red * kSliderToColour;
                dirty = true;
            }

            if (DoColourSlider(mGreenSlider, out float green))
            {
                reset.g = green * kSliderToColour;
                dirty = true;
            }

            if (DoColourSlider(mBlueSlider, out float blue))
            {
                reset.b = blue * kSliderToColour;
                dirty = true;
            }

            if (DoColourSlider(mAlphaSlider, out float alpha))
            {
                reset.a = alpha * kSliderToColour;
                dirty = true;
            }

            if (dirty)
            {
                SelectedColour = reset;
            }

            return dirty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DoHSVSelectorGUI()
        {
            bool dirty = false;

            Color cachedColour = SelectedColour;
            // With the foldout closed no slider runs, but the alpha restore below still reassigns
            // the colour.
            if (FoldoutTitleBar("HSV"))
            {
                GUILayout.BeginVertical(GUI.skin.box);
                {

                    if (DoColourSlider(mHueSlider, out float hue))
                    {
                        // Uses the other two sliders' stored values, so only the slider just moved
                        // takes a new value.
                        SelectedColour = UnityEngine.Color.HSVToRGB(hue / 360.0f, mSaturationSlider.FloatValue * 0.01f, mBrightnessSlider.FloatValue * 0.01f);
                        dirty = true;
                    }

                    if (DoColourSlider(mSaturationSlider, out float saturation))
                    {
                        SelectedColour = UnityEngine.Color.HSVToRGB(mHueSlider.FloatValue / 360.0f, saturation * 0.01f, mBrightnessSlider.FloatValue * 0.01f);
                        dirty = true;
                    }

                    if (DoColourSlider(mBrightnessSlider, out float brightness))
                    {
                        SelectedColour = UnityEngine.Color.HSVToRGB(mHueSlider.FloatValue / 360.0f, mSaturationSlider.FloatValue * 0.01f, brightness * 0.01f);
                        dirty = true;
                    }

                }
                GUILayout.EndVertical();
            }

            // We preserve the alpha from RGB operations.
            Color reset = SelectedColour;
            reset.a = cachedColour.a;
            SelectedColour = reset;

            return dirty;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DoColourSlider(SliderTextFieldCombo slider, out float scaledValue)
        {
            // The dirty flag is what slider.OnGUI returns: whether the value changed to one
            // within range.
            WrapWithHorizontalBox(slider.OnGUI, out bool dirty);

            scaledValue = slider.FloatValue;

            return dirty;
        }

        /// <summary>
        /// A full-width toggle titled with an arrow and the title; a click opens or closes the
        /// section under it, which starts open. Returns whether it is open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FoldoutTitleBar(string title)
        {
            mFoldoutOpen = GUILayout.Toggle(mFoldoutOpen, (mFoldoutOpen ? "▼ " : "► ") + title);
            return mFoldoutOpen;
        }

        /// <summary>
        /// Runs draw inside a horizontal group drawn as a box and hands back what it returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WrapWithHorizontalBox(Func<bool> draw, out bool result)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            result = draw();
            GUILayout.EndHorizontal();
        }
    }

    public partial class SliderTextFieldCombo
    {
        readonly float mMinValue;
        readonly float mMaxValue;

        readonly string mLabel;
        readonly float mLabelWidth;

        readonly string mTextFieldControlName;
        string mInputString;
        readonly string mStringFormat;
        readonly float mTextFieldWidth;

        bool mTextFieldFocusedPreviousFrame;

        const float kTextFieldWidth = 50.0f;
        static int sComboCount;

        /// <summary>
        /// inputString is the field's first text and the value starts at what it parses to;
        /// stringFormat (a string.Format pattern) formats the value into the field after a slider
        /// move. Each combo names its field uniquely, so focus is told apart between combos.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SliderTextFieldCombo(string inputString, string stringFormat, float minValue, float maxValue)
        {
            mInputString = inputString;
            float.TryParse(inputString, out mFloatValue);
            mStringFormat = stringFormat;
            mMinValue = minValue;
            mMaxValue = maxValue;
            mTextFieldWidth = kTextFieldWidth;
            mTextFieldControlName = "SliderTextFieldCombo" + (++sComboCount);
        }


        float mFloatValue;
        public Real RealValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new Real(mFloatValue);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mFloatValue = value.ToFloat();
            }
        }

        public float FloatValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mFloatValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mFloatValue = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool OnGUI()
        {
            float startValue = mFloatValue;
            using (new GUILayout.HorizontalScope())
            {
                if (mLabel != null)
                {
                    GUILayout.Label(mLabel, GUILayout.Width(mLabelWidth));
                }

                GUI.SetNextControlName(mTextFieldControlName);

                // Make textfield
                mInputString = GUILayout.TextField(mInputString, GUILayout.Width(mTextFieldWidth));

                // Manages assignment of value to textfield
                if (GUI.GetNameOfFocusedControl() == mTextFieldControlName)
                {
                    // On gaining focus the text is replaced with the raw value, unformatted, for
                    // editing.
                    if (!mTextFieldFocusedPreviousFrame) // We only want to perform this operation the first time a textfield has focus.
                    {
                        mInputString = mFloatValue.ToString();
                    }

                    mTextFieldFocusedPreviousFrame = true;
                }
                else
                {
                    if (mTextFieldFocusedPreviousFrame) // We only want to perform this operation the first time focus is lost.
                    {
                        // Unparsable text is ignored and the previous value stays; typed values
                        // are not clamped to the slider range.
                        if (float.TryParse(mInputString, out float parsedValue))
                        {
                            mFloatValue = parsedValue;
                        }
                    }

                    mTextFieldFocusedPreviousFrame = false;
                }

                // Make draggable slider
                float prevGuiVal = mFloatValue;

                mFloatValue = GUILayout.HorizontalSlider(mFloatValue, mMinValue, mMaxValue);

                if (prevGuiVal != mFloatValue)
                {
                    mInputString = string.Format(mStringFormat, mFloatValue);
                    // Drops keyboard focus so the next frame does not treat the field as focused
                    // and refill it.
                    GUIUtility.keyboardControl = -1;
                }

                // Returns whether typing or the slider changed the value to one within min..max.
                return mFloatValue != startValue && IsValidValue(mFloatValue);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsValidValue(float value)
        {
            return mMinValue <= value && value <= mMaxValue;
        }
    }
}
