/*
 * Checks the particle system every half second and, once neither it nor its children are alive,
 * deactivates or destroys the object.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	public bool OnlyDeactivate;
	
	void OnEnable ()
	{
		StartCoroutine("CheckIfAlive");
	}
	
	IEnumerator CheckIfAlive (){
		// The do-while waits at least half a second before the first check.
		do {
			yield return new WaitForSeconds(0.5f);
		} while(GetComponent<ParticleSystem>().IsAlive(true));
		if(OnlyDeactivate)
		{	
			this.gameObject.SetActive(false);
		}
		else GameObject.Destroy(this.gameObject);	
		
	}
}
