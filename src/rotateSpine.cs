using UnityEngine;

public class rotateSpine : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		gameObject.transform.eulerAngles = new Vector3(284f, -372f,-345f);	
	}
	void LateUpdate(){
		gameObject.transform.eulerAngles = new Vector3(284f, -372f,-345f);		
	}
}
