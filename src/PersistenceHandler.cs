using UnityEngine;


public class PersistenceHandler : MonoBehaviour
{
	public static PersistenceHandler instance;
	/// <summary>
	/// Not saved: the online prompt reappears after a restart.
	/// </summary>
	public bool allowOnline = false;
	
	void Awake ()
	{
		instance = this;
	}
}
