using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Plain stand-in for the Facebook SDK wrapper: Facebook is not on this player, so there is never a session.
// Login reports failure (FacebookManager.loginSucceededEvent is never raised); requests that need a session fail;
// dialogs are not shown; no page is liked, so no like bonus is ever given. Every call is logged.
public class Facebook
{
	private const string NoSessionError = "no Facebook session on this player";

	private static Facebook _instance = null;

	public static Facebook Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new Facebook();
			}
			return _instance;
		}
	}

	// Facebook is not available on this player: the map screen hides its Facebook button.
	public bool IsEnabled()
	{
		return false;
	}

	public bool IsSessionValid()
	{
		return false;
	}

	public string GetAccessToken()
	{
		return string.Empty;
	}

	public void Login()
	{
		Debug.Log("[Facebook] Login failed: " + NoSessionError);
	}

	public void Logout()
	{
		Debug.Log("[Facebook] Logout: " + NoSessionError);
	}

	// The request needs a session: it fails (answered on a later frame, as the far end answers), and no page is liked.
	public void RequestLikes(Action<bool> completion, string[] pageIds)
	{
		Debug.Log("[Facebook] RequestLikes(" + (pageIds == null ? "" : string.Join(", ", pageIds)) + ") failed: " + NoSessionError + ", nothing is liked");
		if (completion != null)
		{
			Valbezo.Game.CoroutineDownloader.Instance.StartCoroutine(AnswerLater(completion));
		}
	}

	private IEnumerator AnswerLater(Action<bool> completion)
	{
		yield return null;
		completion(false);
	}

	public bool IsLiked(string pageId)
	{
		return false;
	}

	public void GraphRequest(string graphPath, string httpMethod, Dictionary<string, object> parameters, Action<string, object> completion)
	{
		Debug.Log("[Facebook] GraphRequest(" + httpMethod + " " + graphPath + ") failed: " + NoSessionError);
		if (completion != null)
		{
			completion(NoSessionError, null);
		}
	}

	public void PostImage(byte[] image, string message, Action<string, object> completion)
	{
		Debug.Log("[Facebook] PostImage failed: " + NoSessionError);
		if (completion != null)
		{
			completion(NoSessionError, null);
		}
	}

	public void ShowDialog(string dialogType, Dictionary<string, object> parameters)
	{
		Debug.Log("[Facebook] ShowDialog(" + dialogType + ") not shown: " + NoSessionError);
	}

	public void ShowPostMessageDialog()
	{
		Debug.Log("[Facebook] ShowPostMessageDialog not shown: " + NoSessionError);
	}

	public void ShowPostMessageDialogWithOptions(string link, string linkName, string linkToImage, string caption)
	{
		Debug.Log("[Facebook] ShowPostMessageDialogWithOptions(" + link + ") not shown: " + NoSessionError);
	}
}
