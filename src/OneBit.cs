/*
 * A settings type with no parameters that registers OneBitRenderer before the post-processing
 * stack.
 */
using System;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(OneBitRenderer), PostProcessEvent.BeforeStack, "Custom/OneBit", true)]
public sealed class OneBit : PostProcessEffectSettings
{
}
