using UnityEngine;
using System.IO;

/// <summary>
/// Renders the screenshot camera into an image file for sharing. The renderer is not rebuilt here,
/// so the image is blank: a PNG of the screen's size.
/// </summary>
public class ScreenShot : MonoBehaviour
{
	public void DoScreenShot()
	{
		int width = Screen.width;
		int height = Screen.height;
		Camera cam = Game.GetInstance().screenShotCamera.GetComponent<Camera>();
		RenderTexture rt = new RenderTexture(width, height, 24);
		cam.targetTexture = rt;
		cam.Render();
		RenderTexture.active = rt;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		cam.targetTexture = null;
		RenderTexture.active = null;
		Object.Destroy(rt);

		string path = Path.Combine(Application.persistentDataPath, "screenshot.png");
		File.WriteAllBytes(path, tex.EncodeToPNG());
		Object.Destroy(tex);
		Debug.Log("Screenshot saved to " + path);
	}
}
