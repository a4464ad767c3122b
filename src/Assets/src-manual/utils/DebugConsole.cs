using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;

/// <summary>
/// A DebugConsole is done to be created and props are then sets in the inspector for an easier setup
/// </summary>
public class DebugConsole : MonoBehaviour {

	/// <summary>
	/// Used to try and read the commands from a json array rather then hardcoded command array.
	/// </summary>
	public TextAsset	_consoleCommandsJson;

	public int	_maxRows = 8;
	public int	_maxColumns = 3;
	public float _marginVertical = 10;
	public float _marginHorizontal = 10;
	public float _spaceBetweenButtonsHorizontal = 10;
	public float _spaceBetweenButtonsVertical = 10;
	[SerializeField]
	private	bool	_show = false;
	private bool	_showFPS = false;
	private bool	_debugOn;

	///// <summary>
	///// A currentList is of type IDictionary, List<object> or List<string>
	///// </summary>
	private IList							_currentList;
	
	private int								_depth = 0;
	private Dictionary<string, object>		_categoryDict;
	private Dictionary<string, object>		_commandDict;

	private List<object>					_argList;
	private string							_commandName;
	private object[]						_commandArgs;

	private float _yPos, _xPos;
	private float _width, _height;
	private float _widthPlus, _heightPlus;
	private float _widthControls, _widthControlsPlus;
	private int _curRow;

	private int _minIndex;
	private int _maxIndex;



	// For FPS display
	float timeA;
	public int fps;
	public int lastFPS;
	public GUIStyle textStyle;

	private float _screenWidth;
		
	void ComputeSize()
	{
		_screenWidth = Screen.width;

		// Columns share (_maxColumns - 1) gaps and the rows lose _maxRows gaps. For example, a
		// 1000 px width with 10 px margins, 3 columns and 10 px spacing gives 1000 - 20 - 20 =
		// 960, so each button is 320 px wide.
		float width = Screen.width - 2 * _marginHorizontal - (_maxColumns - 1) * _spaceBetweenButtonsHorizontal;
		float height = Screen.height - 2 * _marginVertical - _maxRows * _spaceBetweenButtonsVertical;

		// The control row is split into four equal slots with three gaps between them. Only three
		// slots are used below: Back, Previous and Next.
		float widthControls = Screen.width - 2 * _marginHorizontal - 3 * _spaceBetweenButtonsHorizontal;
		

		_width = width / _maxColumns;
		_widthPlus = _width + _spaceBetweenButtonsHorizontal;

		_widthControls = widthControls / 4;
		_widthControlsPlus = _widthControls + _spaceBetweenButtonsHorizontal;

		// The height is divided by _maxRows + 1 so that one extra row under the grid holds the
		// control buttons.
		_height = height / (_maxRows + 1);
		_heightPlus = _height + _spaceBetweenButtonsVertical;
	}

	void Awake () 
	{
		// Unless the build config says "true", the whole GameObject is destroyed. The return is
		// needed because Destroy is deferred, so the rest of Awake would still run.
		bool bShowConsole = Valbezo.PlatformBridge.Instance.GetBuildConfigVariable("com.valbezo.game.debug.displayConsole") == "true";
		if(!bShowConsole)
		{
			Destroy(this.gameObject);
			return;
		}

		_showFPS = Valbezo.PlatformBridge.Instance.GetBuildConfigVariable("com.valbezo.game.debug.displayFPS") == "true";

		ComputeSize();
		_minIndex = 0;
		// One page shows the indices from _minIndex up to, but not including, _maxIndex. That is
		// _maxRows * _maxColumns buttons.
		_maxIndex = _maxRows * _maxColumns;

		// The JSON is expected to look like {category: {command: [[options for arg 0], [options
		// for arg 1], ...]}}. If the top level is not an object, _categoryDict is null and
		// UpdateDepth throws.
		_categoryDict = Json.Deserialize( _consoleCommandsJson.text ) as Dictionary<string, object>;
		_depth = 0;
		UpdateDepth();
	}

	void ResetGUI()
	{
		_yPos = _marginVertical;
		_xPos = _marginHorizontal;
		_curRow = 0;
	}

	bool DisplayButton(string sText)
	{
		return GUI.Button( new Rect( _xPos, _yPos, _width, _height ), sText );
	}

	bool DisplayControlButton(string sText)
	{
		return GUI.Button( new Rect( _xPos, _yPos, _widthControls, _height ), sText );
	}

	void ComputeNextButton()
	{
		// Buttons fill column by column. After _maxRows buttons, the position wraps back to the
		// top of the next column.
		++ _curRow;
		if(_curRow < _maxRows)
		{
			_yPos += _heightPlus;
		}
		else
		{
			_yPos = _marginVertical;
			_xPos += _widthPlus;
			_curRow = 0;
		}
	}

	void UpdateControlButtons()
	{
		ResetGUI();
		// The control row sits just below the full grid.
		_yPos += _maxRows * _heightPlus;


		// Back is only drawn above depth 0. The x advance still happens, so Previous and Next
		// never move.
		if( _depth > 0 && DisplayControlButton("Back"))
		{
			-- _depth;
			UpdateDepth();
		}
		_xPos += _widthControlsPlus;

		if( DisplayControlButton("Previous"))
		{
			if(_minIndex > 0)
			{
				// Paging moves by _maxRows, which is one column, not a whole page. With 8 rows and
				// 3 columns the first page shows 0..23, and Next then shows 8..31.
				_maxIndex -= _maxRows;
				_minIndex -= _maxRows;
			}
		}
		_xPos += _widthControlsPlus;

		if( DisplayControlButton("Next"))
		{
			if(_maxIndex < _currentList.Count)
			{
				_maxIndex += _maxRows;
				_minIndex += _maxRows;
			}
		}
	}

	/// <summary>
	/// Updates the information to display hierarchicaly of inspector commands
	///  depth 0 are categories from the JSON
	///  depth 1 are list of the command inside the category
	///  depth 2 or higher are args for the command
	/// Serves as OnClick behaviour
	/// </summary>
	void UpdateDepth()
	{
		// Every depth change starts again on the first page.
		_minIndex = 0;
		_maxIndex = _maxRows * _maxColumns;

		// depth 0 are categories from the JSON
		if(_depth == 0)
		{
			_currentList = new List<string>( _categoryDict.Keys );
		}
		// depth 1 are list of the command inside the category
		else if(_depth == 1)
		{
			_currentList = new List<string>( _commandDict.Keys );
		}
		// depth 2 or higher are args for the command
		else if(_depth > 1)
		{
			// Depth 2 selects the options for arg 0, depth 3 those for arg 1, and so on. Each arg
			// entry must be a JSON array, or _currentList becomes null.
			int iArg = _depth - 2;
			if(iArg < _argList.Count)
			{
				_currentList = _argList[iArg] as List<object>;
			}
			else
			{
				LaunchCommand();
			}
		}
	}

	/// <summary>
	/// Once we passed the arguments of a functions, we can call it and reset our menu.
	/// </summary>
	void LaunchCommand()
	{
		// The command is later sent with SendMessage to every component on this GameObject, with
		// the whole args array as one value. A command without an arg list sends null.
		_currentList = null;

		if(_debugOn)
		{
			string concatenateArgs = string.Empty;
			if(_commandArgs != null)
			{
				foreach(object arg in _commandArgs)
				{
					concatenateArgs += arg.ToString();
					concatenateArgs += ", ";
				}
			}
			// Each argument is followed by ", ", including the last one.
			Debug.Log("Launching debug command: " + _commandName + ", args: " + concatenateArgs);
		}
		

		// send signal to method
		SendMessage(_commandName, _commandArgs);


		// After a launch, the menu always goes back to the categories.
		_depth = 0;
		UpdateDepth();
	}

	/// <summary>
	/// Serves as OnClick behaviour for the GUI
	/// </summary>
	void OnButtonClicked(int i)
	{
		// i is an absolute index into _currentList, not a position within the page.
		string sButtonName = _currentList[i].ToString();
		// previous list of commands had {category, { command, [args] }}
		// if depth == 0, we have a category, open commands
		if(_depth == 0)
		{
			// Each category value must be a JSON object, or the next UpdateDepth throws.
			_commandDict = _categoryDict[sButtonName] as Dictionary<string, object>;
			
			++ _depth;
			UpdateDepth();
		}
		//if depth == 1, we have a command, open args
		else if(_depth == 1)
		{
			_commandName = sButtonName;
			
			// A command whose value is not a JSON array launches at once with no args.
			_argList = _commandDict[sButtonName] as List<object>;
			if( _argList != null)
			{
				_commandArgs = new object[_argList.Count];
			
				++ _depth;

				UpdateDepth();
			}
			else
			{
				_commandArgs = null;
				LaunchCommand();
			}
		}

		// if depth >= 2, we have one query a command and query for some args
		else if(_depth > 1)
		{
			int iArgIndex = _depth - 2;
			// The raw JSON value is stored, so it may be a string, long or double. This is why
			// handlers call ToString or cast.
			_commandArgs[iArgIndex] = _currentList[i];
			++iArgIndex;

			// if we have more then one arg, build more menus
			if(iArgIndex < _argList.Count)
			{
				++ _depth;
				UpdateDepth();
			}
			// if we have finished building the args then we can launch our command and reset menu
			else
			{
				LaunchCommand();
			}
		}
	}

	/// <summary>
	/// OnGUI is the main method eis always called each renderer frame.
	/// </summary>
	void OnGUI()
	{
		if(_showFPS)
		{
			Rect rectObj = new Rect(Screen.width-90, 2, 80,80);
			GUI.Label (rectObj, ""+this.lastFPS, textStyle);
		}

		// Only a width change triggers a new layout. A height-only change keeps the old sizes.
		if(_screenWidth != Screen.width)
		{
			ComputeSize();
		}

		if(_show)
		{
			ResetGUI();
			// A click inside this loop can replace _currentList and reset the indices. The
			// condition re-reads both, so the rest of this frame draws from the new list.
			for (int i = _minIndex; i < _currentList.Count && i < _maxIndex ; i++)
			{
				string label = _currentList[i].ToString();

				// buttons are displayed by columns like the following
				// 1  4  7
				// 2  5  8
				// 3  6  9

				if(DisplayButton(label))
				{
					OnButtonClicked(i);				
				}
				ComputeNextButton();
			}

			UpdateControlButtons();

		}
		
		//DEBUG MENU BUTTON
		float debugButtonX = Screen.width - _marginHorizontal - _height;
		// The Debug toggle is a square with sides of _height, placed in the bottom-right corner.
		float debugButtonY = Screen.height - _marginVertical - _height;
		
		if ( GUI.Button( new Rect( debugButtonX, debugButtonY, _height, _height ), "Debug" ) )
		{
			// While the console is open, UICamera input is turned off.
			_show = !_show;
			// we don't want to click on things behind if opening the debug menu
			UICamera.DisableAllInputs = _show;
		}
	}

	/// <summary>
	/// Update is called once per frame
	/// Used to compute fps.
	/// </summary>
	void Update()
	{
		// Frames are counted over one-second windows of unscaled real time. The +1 counts the
		// frame that closes the window.
		if (Time.realtimeSinceStartup - timeA <= 1){
			fps++;
		}else{
			lastFPS = fps+1;
			timeA = Time.realtimeSinceStartup;
			fps = 0;
		}
	}
	
	// Show Message
	private static string sMessagePopup = string.Empty;
	public static void ShowDebugPopup(string message)
	{
		sMessagePopup = message;
	}

}
