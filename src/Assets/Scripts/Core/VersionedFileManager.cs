/*
 * Keeps an encrypted, versioned data file in step with a server, falling back to a bundled
 * resource. RefreshFileAndCheckForDownload fetches a version file at most once a day. When that
 * version differs from the local one and is positive, the data file is downloaded, decrypted and
 * checked by callbackIsOk, then saved along with the version, and callbackDownloaded is called. A
 * negative version makes GetVersionedFileContent serve the bundled resource instead. The next
 * download time is kept in encrypted user settings.
 */
using UnityEngine;
using System.IO;
using Valbezo.Game;
using System;


public class VersionedFileManager
{
	public VersionedFileManager( Func<string,bool> callbackIsOk, Func<bool> callbackDownloaded, string serverUrl, string fileNameIdentifier, string typeName )
	{
		_coroutineDownloaderGameObject = new GameObject();
		_coroutineDownloaderGameObject.AddComponent<CoroutineDownloader>();

		_serverUrl	= serverUrl;
		_fileNameIdentifier = fileNameIdentifier;

		// Example: identifier "shop" and type "Items" give "shopItemsdownloaded.xml",
		// "shopItemsversion" and the resource path "shop/shopItems"; both files are fetched from
		// serverUrl plus the same name.
		_saveFileName	= fileNameIdentifier + typeName + "downloaded.xml";
		_versionFileName	= fileNameIdentifier + typeName + "version";
		_rootXmlResourcePath	= fileNameIdentifier + "/" + fileNameIdentifier + typeName;

		_envValueName = "nextSaveTime" + fileNameIdentifier;
		
		_callbackIsOk = callbackIsOk;
		_callbackDownloaded = callbackDownloaded;

		_localFolder = Application.persistentDataPath+"/";
		
		string nextDownloadDateStr;
		bool exit = UserSettings.Instance.GetStoredValue( EEnvDict.ENV_CRYPTED, _envValueName, out nextDownloadDateStr);
		if( !exit)
		{
			// With no stored time, the value parses as file time 0, which is long past, so the
			// first refresh downloads.
			nextDownloadDateStr = "0";	
		}
		
		_nextDownloadDate = DateTime.FromFileTime( System.Int64.Parse(nextDownloadDateStr) );

		// A negative version saved earlier keeps the downloaded file ignored from the start.
		if (GetVersionFromLocalFile() < 0)
		{
			_isVersionNegative = true;
		}

	}
	
	public void RefreshFileAndCheckForDownload()
	{
		DateTime time = System.DateTime.Now;
		//We check only for env and local
		if( time > _nextDownloadDate)
		{
			Debug.Log("[VersionedFileManager] Refreshing " + _fileNameIdentifier +" ! Downloading distant version : "+ _versionFileName);
			//This is sensitive information we stock it in crypted envs var
			UserSettings.Instance.SetStoredValue( EEnvDict.ENV_CRYPTED, _envValueName, time.AddDays(1.0).ToFileTime().ToString() );
			_nextDownloadDate = time.AddDays(1.0);
			
			DownloadVersion();
		}
	}
	
	public string GetVersionedFileContent()
	{
        string xml = null;

        // When this build variable is "true", only the bundled resource is used.
        if (BuildConfigVariables.Instance.ContainsVariable("com.valbezo.game.debug.DeactivateDistantShop"))
        {
            if (BuildConfigVariables.Instance["com.valbezo.game.debug.DeactivateDistantShop"].Equals("true"))
            {
                return (GetRootFileContent());
            }
        }

        if (!_isVersionNegative)
        {
            xml = GetDownloadedFileContent();
        }

        // Mal telecharge xml = null

        if (xml == null)
            xml = GetRootFileContent();

		return xml;
	}

	private string GetDownloadedFileContent()
	{
		if (File.Exists(_localFolder+_saveFileName))
        {
			Debug.Log("[VersionedFileManager] GetVersionedFileContent() returned Downloaded file content : "+_localFolder+_saveFileName);
			// The file is kept encrypted as received and is decrypted on each read.
			return EncryptorDecryptor.Instance.DecryptAndBase64(File.ReadAllText(_localFolder+_saveFileName));
		}

		return null;
	}

	private string GetRootFileContent()
	{
		Debug.Log("[VersionedFileManager] GetVersionedFileContent() returned Root file content : "+_rootXmlResourcePath);

		return Resources.Load(_rootXmlResourcePath).ToString();
	}
	
	void DownloadVersionCallback(WWW downloadedVersion)
	{
		if( null == downloadedVersion.error )
		{
			if ( downloadedVersion.text != null) 
			{
				int localVersion = GetVersionFromLocalFile();
				int actualVersion = 0;
				try
				{
					actualVersion = ConvertStringToInt32 (downloadedVersion.text);
				}
				catch(Exception e)
				{
					Debug.LogWarning ("[VersionedFileManager] Parsing Error : " + e);
				}

				// 0 is what an unparsable version turns into, and it is ignored, so nothing
				// changes.
				if( actualVersion != 0)
				{
					// Examples: local 3 and remote 4 downloads the data file; local 3 and remote
					// -1 saves -1 and switches to the bundled resource; local -1 and remote -1
					// only sets the flag again.
					if ( localVersion != actualVersion)
					{
						//File Version differs then update
						if ( actualVersion < 0)
						{
							//Write version file
							WriteInFile ( downloadedVersion.text, _localFolder+_versionFileName);
							_isVersionNegative = true;
							_callbackDownloaded();
						}
						else
						{
							//The version file is written once its file is downloaded and checked
							DistantDownloader save = new DistantDownloader (downloadedFile => DownloadFileCallback (downloadedFile, downloadedVersion.text));
							// The version text travels with the callback so that it is written
							// only after the data passes its check.
							save.Download (_serverUrl + _saveFileName);
						}
					}
					else if (actualVersion < 0)
					{
						_isVersionNegative = true;
						_callbackDownloaded();
					}
				}
			}
			else 
			{
				Debug.LogWarning("[VersionedFileManager] Empty Version File !");
			}
		}
		else
		{
			Debug.LogWarning("[VersionedFileManager] Error = " + downloadedVersion.error);
		}
	}

	void DownloadFileCallback(WWW downloadedFile, string version)
	{
		if( null == downloadedFile.error )
		{
			//If the file is not empty
			if( downloadedFile.text != null )
			{
				//We check the availbility of datas.
				if (CheckDownloadedSave (downloadedFile.text))
				{
					Debug.Log("[VersionedFileManager] New Downloaded File OK");
					
					//We keep the file datas
					_xmlDatas = EncryptorDecryptor.Instance.DecryptAndBase64(downloadedFile.text);
					
					//We save it at original place
					WriteInFile( downloadedFile.text, _localFolder+_saveFileName);
					// The version is written after the data file.
					WriteInFile( version, _localFolder+_versionFileName);
					_isVersionNegative = false;

					_callbackDownloaded();
				}
			}
		}
		else
		{
			Debug.LogWarning("[VersionedFileManager] Error = " + downloadedFile.error);
		}
	}
	
	//------------------
	//Utils
	
	private int GetVersionFromLocalFile()
	{
		string localVersion = null;
		
		if(File.Exists (_localFolder+_versionFileName))
		{
			localVersion = File.ReadAllText (_localFolder+_versionFileName);
		}
		else
		{
			// No local version file counts as version 0.
			return 0;
		}

		int actualVersion = 0;
		try
		{
			actualVersion = ConvertStringToInt32 (localVersion);
		}
		catch(Exception e)
		{
			Debug.LogWarning ("[VersionedFileManager] Parsing Error : " + e);
			return 0;
		}

		return actualVersion;
	}
	
	private int ConvertStringToInt32( string intAsString )
	{
		int i = 0;
		
		try
		{
			i = System.Convert.ToInt32( intAsString );
		}
		catch( Exception )
		{
			Debug.LogWarning( "[VersionedFileManager] Parsing Error ! Trying to parse = " + intAsString );
			// Unparsable text yields 0, the value callers treat as no version.
			return 0;
		}
		
		return i;
	}
	
	//this should be done only when time is up
	private void DownloadVersion()
	{
		DistantDownloader loadVersion = new DistantDownloader (DownloadVersionCallback);
		loadVersion.Download (_serverUrl + _versionFileName);
	}

	private void WriteInFile( string dataToSave, string filePath)
	{
		// A StreamWriter opened on a path overwrites any existing file.
		StreamWriter writer = new StreamWriter(filePath);
	
		Debug.Log("[VersionedFileManager] Flush ok in " + filePath);
		writer.Write(dataToSave);
		//Don't forget to close the writer
		writer.Close();
	}
	
	//Return false if the datas are corrupted
	private bool CheckDownloadedSave(string downloadedSave)
	{
		string decryptXml = null;
		
		//Here we need to have crypted informations
		decryptXml = EncryptorDecryptor.Instance.DecryptAndBase64(downloadedSave);

		// callbackIsOk gets the decrypted text and decides whether it is usable.
		return _callbackIsOk.Invoke(decryptXml);
	}


	private string _serverUrl;
	private string _saveFileName;
	private string _versionFileName;
	private string _rootXmlResourcePath;
	private string _xmlDatas	= null;
	private string _fileNameIdentifier = null;
	private string  _envValueName;
	private string  _localFolder;
	private DateTime _nextDownloadDate;

	private GameObject	_coroutineDownloaderGameObject;
	private bool _isVersionNegative = false;

	Func<string,bool>	_callbackIsOk;
	Func<bool>			_callbackDownloaded;
}
