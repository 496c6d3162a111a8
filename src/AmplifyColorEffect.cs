using UnityEngine;

/// <summary>
/// Amplify Color scene deployment component.
/// Place this script in your main camera object and follow the instructions  to configure effect.
/// For more information on Amplify Color please visit http://www.amplify.pt
/// </summary>
[ExecuteInEditMode]
[ImageEffectTransformsToLDR]
[AddComponentMenu("Image Effects/Amplify Color")]
public sealed class AmplifyColorEffect : AmplifyColorBase
{
}
