/*
 * Keeps a model's surfaces with their colours, and separately with their sizes, as parallel
 * arrays, then turns the colours into one material per surface. runColourCode needs
 * storeSurfaceColours first, since it reads colours and surfaces.
 */
using UnityEngine;

public class ColourEngine : MonoBehaviour {
	public Material[] materials;
	private string modelType = "";
	private int[] surfaces;
	private Vector4[] colours;
	private int[] sizeSurfaces;
	private Vector3[] sizes;
	private bool isPlayer = false;

	public void storeSurfaceColours(string inType, int max, int[] inSurfaces, Vector4[] inColours) {
		modelType = inType;
		surfaces = inSurfaces;
		colours = inColours;
	}

	public void storeSurfaceSizes(string inType, int max, int[] inSurfaces, Vector3[] inSizes) {
		modelType = inType;
		sizeSurfaces = inSurfaces;
		sizes = inSizes;
	}

	public void setIsPlayer(bool inBool) { isPlayer = inBool; }

	// One material per stored surface, in its colour
	public void runColourCode(bool inBool) {
		materials = new Material[colours.Length];
		for (int i=0; i<colours.Length; i++) {
			materials[i] = new Material();
			// Model type "KRIA" and surface 3 give the name "KRIA_3".
			materials[i].name = modelType + "_" + surfaces[i];
			materials[i].color = new Color(colours[i].x, colours[i].y, colours[i].z, colours[i].w);
		}
	}
}
