/*
 * Returns the retina texture on retina screens when assigned, otherwise the normal texture.
 */
using UnityEngine;

[System.Serializable]
public class TextureProxy {

	public Texture normal;
	public Texture retina;
		
	public Texture proxy {
		get {
			if ( Init.retina ) {
				return retina != null ? retina : normal;
			}

			return normal;
		}
	}

}
