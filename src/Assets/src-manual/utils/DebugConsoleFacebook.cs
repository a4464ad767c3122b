/*
 * Debug console handlers for Facebook session, graph, dialog and image-posting calls, made through
 * the Facebook singleton. Each handler reads its sub-command from the first element of the
 * argument array. Requests that return data report through completionHandler, which logs either
 * the error or the result. Posting an image runs in two stages: the handler deletes any old
 * screenshot and asks Unity to capture a new one, then a coroutine waits for the file to appear
 * before reading its bytes and posting them.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class DebugConsoleFacebook : MonoBehaviour {

	public DebugConsoleFacebook ()
	{}	

	/// <summary>
	/// Shared by the capture call and the path the coroutine polls, so both name the same file.
	/// </summary>
	public static string screenshotFilename = "facebookScreenshot.png";	
	
	/// <summary>
	/// Generix Completion Handler
	/// </summary>
	void completionHandler(string error, object result)
	{
		// A non-null error takes precedence; the result is only logged when there is no error.
		if(error != null)
			Debug.LogError(error);
		else
			Debug.Log(result);
	}
	
///////////////////////////////
// Facebook Init
///////////////////////////////
	
	public void FacebookInit(object[] args)
	{
		// The returned flag is not logged here, unlike in the IsSessionValid sub-command.
		Facebook.Instance.IsSessionValid();
	}
	
///////////////////////////////
// Facebook Session
///////////////////////////////
	
	public void FacebookSession(object[] args)
	{
		string sCommand = args[0].ToString();

		if(sCommand == "Login")
		{
			Facebook.Instance.Login();
		}
		else if(sCommand == "Logout")
		{
			Facebook.Instance.Logout();
		}
		else if(sCommand == "IsSessionValid")
		{
			bool bIsSessionValid = Facebook.Instance.IsSessionValid();
			Debug.Log("Is session valid?: " + bIsSessionValid);
		}
		else if(sCommand == "GetSessionToken")
		{
			string sSessionToken = Facebook.Instance.GetAccessToken();
			// Only the token's presence and length are logged, never its text.
			Debug.Log("session token: " + (string.IsNullOrEmpty(sSessionToken) ? "none" : "present, length " + sSessionToken.Length));
		}
	}

///////////////////////////////
// Facebook Graph Requests
///////////////////////////////

	public void FacebookGraphRequest(object[] args)
	{
		string sCommand = args[0].ToString();
		
		if(sCommand == "Me")
		{
			Facebook.Instance.GraphRequest("me", "GET", null, this.completionHandler);
		}
		// This is a separate if rather than an else-if, so Me and Likes are tested independently.
		if(sCommand == "Likes")
		{
			// The same array is passed to the request and read again in the callback, so once the
			// request succeeds each listed page is logged with its liked state.
			string[] likes = { "152415054821136", "141889963483", "81174647292", "35547436135" };
			Facebook.Instance.RequestLikes(delegate( bool success )
	        {
	            if( success )
	            {
	                foreach( var likedPage in likes )
	                    Debug.Log( likedPage + " : " + Facebook.Instance.IsLiked( likedPage ) );
	            }
	            else
	            {
	                Debug.LogError( "Request likes failed." );
	            }
	        }, likes);
		}
	}
	
///////////////////////////////
// Facebook Web Dialogs
///////////////////////////////
	
	public void FacebookWebDialogFeed( object[] args )
	{
		string sCommand = args[0].ToString();
		
		if( sCommand == "Post" )
		{
			Debug.Log( "Facebook.instance.showPostMessageDialog" );
			Facebook.Instance.ShowPostMessageDialog();
		}
		else if(sCommand == "Post++")
		{
			Debug.Log( "Facebook.instance.showPostMessageDialog" );
			Facebook.Instance.ShowPostMessageDialogWithOptions("http://www.sample-studio.example", "Sample Studio", "http://prime31.com/assets/images/banners/tweetsBannerLogo.png", "image caption here" );
		}
		else if( sCommand == "PostImage" )
		{	
			string path = Application.persistentDataPath + "/" + screenshotFilename;
			// Deleting first makes the existence poll wait for the new capture instead of finding
			// an earlier file.
			File.Delete( path );
			Application.CaptureScreenshot( screenshotFilename );
			StartCoroutine( PostImageOnceWritten( path ) );
		}
	}
	
	// The screenshot is written at the end of the frame at the soonest: it is read once it is there.
	IEnumerator PostImageOnceWritten( string path )
	{
		// Checks once per frame until the file exists; there is no timeout.
		while( !File.Exists( path ) )
			yield return null;
		byte[] bytes = File.ReadAllBytes( path );
		Facebook.Instance.PostImage(bytes, "im an image posted from Android", this.completionHandler );
	}
	
	public void FacebookWebDialogAppRequest( object[] args )
	{
		Dictionary<string,object> arguments = new Dictionary<string, object>();
		arguments.Add( "message", "check out my cool app" );
		// Opens the app request dialog with a fixed message; the console arguments are not read.
		Facebook.Instance.ShowDialog( "apprequests", arguments );
	}
}
