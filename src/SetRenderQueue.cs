/*
 * On Start, copies the renderer's shared material, sets the copy's render queue to renderQueue and
 * assigns it to this renderer alone. OnDestroy destroys the copy.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
	public int renderQueue = 4000;
	Material mMat;


	void Start ()
	{
		Renderer ren = GetComponent<Renderer>();
		if (ren == null)
		{
			ParticleSystem par = GetComponent<ParticleSystem>();
			if (par != null)
			{
				ren = par.GetComponent<Renderer>();
			}
		}
		
		if (ren != null)
		{
			mMat = new Material(ren.sharedMaterial);
			mMat.renderQueue = renderQueue;
			ren.material = mMat;
		}
	}
	
	
	
	void OnDestroy ()
	{
		if (mMat != null)
			Destroy(mMat);
	}
}
