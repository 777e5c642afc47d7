/*
 * Draws the texture Background/bg_fill as two strips over the screen after the camera renders,
 * covering the area outside the UI's scaled size. Start picks a layout from the sign of
 * UIRoot.useFilled and removes the component when it is zero. It precomputes eight vertices, which
 * OnPostRender draws every frame as two GL quads.
 */
using UnityEngine;

public class DrawFilled : MonoBehaviour {
	
	private Material mat;
	private Color color = Color.white;
	private Vector4[] quads = new Vector4[8];

	void Start()
	{
		if(UIRoot.useFilled == 0){
			Destroy(this);
			return;
		}
		mat = new Material(Shader.Find("Unlit/Transparent Colored"));
		mat.mainTexture = Resources.Load("Background/bg_fill", typeof(Texture)) as Texture;
		if(UIRoot.useFilled < 0)
		{
			// Each Vector4 holds texture u and v, then screen x and y in 0 to 1 ortho space. With
			// zoomRatio 1, width 960 and a screen 1280 wide, er is 0.75. The strips then run from
			// x 0 to 0.125 and from 0.875 to 1, and bt is 0.6875.
			float bt = 1f - (Screen.width/UIRoot.zoomRatio - UIRoot.width) / (2048f - 1024f);
			float er = UIRoot.zoomRatio * UIRoot.width / Screen.width;
			float border = (1f - er) * 0.5f;
			float boder2 = (1f + er) * 0.5f;
			quads[0] = new Vector4(0f, bt, 0f, 0);
			quads[1] = new Vector4(0f, 1f, border, 0);
			quads[2] = new Vector4(1f, 1f, border, 1);
			quads[3] = new Vector4(1f, bt, 0, 1);
			quads[4] = new Vector4(0f, 1, boder2, 0);
			quads[5] = new Vector4(0f, bt, 1, 0);
			quads[6] = new Vector4(1f, bt, 1, 1);
			quads[7] = new Vector4(1f, 1, boder2, 1);
		}else{
			float bt = 1f - (Screen.height/UIRoot.zoomRatio - UIRoot.height) / (2048f - 1024f);
			float er = UIRoot.zoomRatio * UIRoot.height / Screen.height;
			float border = (1f - er) * 0.5f;
			float boder2 = (1f + er) * 0.5f;
			quads[0] = new Vector4(0f, bt, 0f, 0);
			quads[1] = new Vector4(1f, bt, 1f, 0);
			quads[2] = new Vector4(1f, 1f, 1, border);
			quads[3] = new Vector4(0f, 1f, 0, border);
			quads[4] = new Vector4(0f, 1, 0, boder2);
			quads[5] = new Vector4(1f, 1, 1, boder2);
			quads[6] = new Vector4(1f, bt, 1f, 1f);
			quads[7] = new Vector4(0f, bt, 0f, 1f);
		}


	}


	void OnPostRender()
	{
		GL.PushMatrix();
		mat.SetPass(0);
		GL.LoadOrtho();
		GL.Begin(GL.QUADS);
		GL.Color(color);
		foreach(Vector4 v in quads)
		{
			GL.TexCoord2(v.x, v.y);
			GL.Vertex3(v.z, v.w, 0);
		}
		GL.End();
		GL.PopMatrix();
	}
}
