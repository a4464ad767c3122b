/*
 * Base for popups shown through NotificationsManager: subclasses fill themselves from args in
 * ShowPopup and call OnFinish to close. OnFinish destroys instantiated copies and lets the manager
 * show the next popup. Escape is polled every frame and mapped to OnBackActionCalled, then
 * UpdateSpecific runs as the per-subclass hook.
 */
using UnityEngine;

/// <summary>
/// Popup.
/// </summary>
public abstract class AbstractValbezoPopup : MonoBehaviour 
{
	// Settings
	public bool bDestroyOnFinish = false;
	public AudioClip clip;
	public object[] args;
	public AbstractValbezoPopup linkedPrefab;
	public Vector3 startPos;

	abstract public void ShowPopup(object[] args);
	abstract public void OnBackActionCalled();

	/// <summary>
	/// The clip plays each time the popup is enabled, including when it is first shown.
	/// </summary>
	void OnEnable()
	{
		if (clip != null)
			NGUITools.PlaySound(clip);
	}
	
	public void OnFinish()
	{
		if (bDestroyOnFinish)
			Destroy(this.gameObject);
		
		NotificationsManager.OnPopupFinished();
	}
	
	protected void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) {
			OnBackActionCalled();
		}
		
		UpdateSpecific();
	}
	
	public virtual void UpdateSpecific()
	{
		
	}
}
