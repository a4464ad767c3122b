/*
 * Diagnostic dumps of what is loaded in memory (textures, atlases, audio clips and game objects),
 * each built as text and written to the log. Resources.FindObjectsOfTypeAll also returns loaded
 * objects that are not active in the scene, while FindObjectsOfType returns only active scene
 * objects. UnloadAtlas uses that difference to separate atlases that sprites use from atlases that
 * are merely loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

public class DebugConsoleLeaks : MonoBehaviour {

	public DebugConsoleLeaks () {}	
	
	void ListLoadedTextures()
	{
		Texture[] textures = (Texture[])Resources.FindObjectsOfTypeAll(typeof(Texture));
		string fullTextInfo = string.Empty;
		for(int i=0; i < textures.Length; i++)
		{	
			// Unnamed objects are skipped, so the printed index keeps the array position and can
			// jump.
			if(textures[i].name == string.Empty)
				continue;
			// Only textures larger than 10000 pixels are listed. For example, 128x128 is 16384
			// pixels and prints as 16k by integer division, while 64x64 is 4096 pixels and is left
			// out.
			if(textures[i].width * textures[i].height > 10000)
				fullTextInfo += i.ToString()+". "+textures[i].name+" size "+ textures[i].width * textures[i].height /1000 + "k \n";
			// When a named texture is reached at index 500, the text built so far is flushed to
			// the log and restarted, splitting a long list across two entries.
			if(i == 500)
			{
				Debug.Log(fullTextInfo);
				fullTextInfo = string.Empty;
			}
		}
		Debug.Log(fullTextInfo);
		
		fullTextInfo = string.Empty;
		
		UISprite[] sprites = (UISprite[])FindObjectsOfType(typeof(UISprite));
		foreach(UISprite sprite in sprites)
		{
			// The second pass lists each active sprite with the atlas it draws from.
			fullTextInfo += sprite.name + " Atlas : " + sprite.atlas.name +"\n";
		}
		Debug.Log(fullTextInfo);
	}
	
	void UnloadAtlas()
	{
		UIAtlas[] atlas = (UIAtlas[])Resources.FindObjectsOfTypeAll(typeof(UIAtlas));
		List<string> atlasName = new List<string>();
		string fullTextInfo = string.Empty;
		for(int i=0; i < atlas.Length; i++)
		{
			if(atlas[i].name == string.Empty)
				continue;

			atlasName.Add (atlas[i].name);
			fullTextInfo += i.ToString()+". "+atlas[i].name+" \n";
			if(i == 500)
			{
				Debug.Log(fullTextInfo);
				fullTextInfo = string.Empty;
			}
		}
		Debug.Log(fullTextInfo);
		
		fullTextInfo = string.Empty;
		
		UISprite[] sprites = (UISprite[])FindObjectsOfType(typeof(UISprite));
		List<string> atlasUsed = new List<string>();
		foreach(UISprite sprite in sprites)
		{
			fullTextInfo += sprite.name + " Atlas : " + sprite.atlas.name +"\n";
			// atlasUsed keeps each atlas name once and logs it the first time a sprite refers to
			// it.
			if(!atlasUsed.Contains(sprite.atlas.name))
			{
				atlasUsed.Add(sprite.atlas.name);
				Debug.Log("Atlas used : "+sprite.atlas.name);
			}
		}
		Debug.Log(fullTextInfo);
		
		Texture[] textures = (Texture[])Resources.FindObjectsOfTypeAll(typeof(Texture));
		for(int i=0; i < textures.Length; i++)
		{
			// A texture is unloaded when its name matches a loaded atlas name but no active sprite
			// uses an atlas of that name; the matching is by name alone.
			if(!atlasUsed.Contains(textures[i].name) && atlasName.Contains(textures[i].name))
			{
				Debug.Log("Atlas removed : "+textures[i].name);
				Resources.UnloadAsset(textures[i]);
			}
		}
	}
	
	void ListLoadedAudio()
	{
		AudioClip[] audioClips = (AudioClip[])Resources.FindObjectsOfTypeAll(typeof(AudioClip));
		string fullTextInfo = string.Empty;
		for(int i=0; i < audioClips.Length; i++)
		{	
			if(audioClips[i].name == string.Empty)
				continue;
			fullTextInfo += i.ToString()+". "+audioClips[i].name +"length "+ audioClips[i].length + "\n";
		}
		Debug.Log(fullTextInfo);
	}
	
	void ListLoadedGameObjects()
	{
		UnityEngine.Object[] gameObjects = Resources.FindObjectsOfTypeAll(typeof(GameObject));
		string fullTextInfo = string.Empty;
		for(int i=0; i < gameObjects.Length; i++)
		{	
			if(gameObjects[i].name == string.Empty)
				continue;
			fullTextInfo += i.ToString()+". "+gameObjects[i].name +"\n";
		}
		Debug.Log(fullTextInfo);
	}
}
