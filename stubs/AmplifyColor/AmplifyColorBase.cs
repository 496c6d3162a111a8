// Stands in for Amplify Color's AmplifyColorBase: holds the colour look-up texture a camera grades with.
using UnityEngine;

public class AmplifyColorBase : MonoBehaviour
{
	public Texture LutTexture;
}
