/*
 * Keeps shader objects found by name at Init, and lets ReloadShader point a material back at the
 * known shader with the same name.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShaderManager {

	public Dictionary<string, Shader> KnownShaders = new Dictionary<string, Shader>();

	public void Init() {
		KnownShaders["tk2d/BlendVertexColor"] = Shader.Find("tk2d/BlendVertexColor");
		KnownShaders["tk2d/BlendVertexGrayscale"] = Shader.Find("tk2d/BlendVertexGrayscale");
		KnownShaders["tk2d/PremulVertexColor"] = Shader.Find("tk2d/PremulVertexColor");
		KnownShaders["tk2d/BlendVertexSilhouette"] = Shader.Find("tk2d/BlendVertexSilhouette");
	}

	public void ReloadShader(Material m) {
		// Materials whose shader name was not registered in Init are left unchanged.
		if(m != null && m.shader != null && KnownShaders.ContainsKey(m.shader.name)) {
			Shader s = KnownShaders[m.shader.name];
			if(s != m.shader) { //if its the same do nothing
				m.shader = s;
			}
		}
	}
}
