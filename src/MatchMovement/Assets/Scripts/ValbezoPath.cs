/*
 * A scene component that marks one spline segment of a movement network and links it to following
 * segments and destination zones. In Awake each path, and each of its zones, gets a numeric id
 * from a static counter. In Start a static weighted adjacency matrix over those ids is built once.
 * ComputeNextDestination, IsNodeAccessible and GetPathAccessibility run Dijkstra over that matrix
 * and walk its predecessor array back to this path. Destroying a path rewrites its outgoing edges
 * and raises events. The editor gizmos draw the path's width and its links.
 */
using UnityEngine;
using System.Collections.Generic;



public class ValbezoPath : MonoBehaviour {
	private bool bDestroyed = false;
	[SerializeField]
	float m_SplineWidth    = 1f;
	[SerializeField]
	float m_SplineGizmoDef = 60f;
	[SerializeField]
	ValbezoPath[] m_NextPaths;

	[SerializeField]
	DestinationZone[] m_ShootZones;
	[SerializeField]
	NoStopShootZone m_NoStopShootZones;

	[SerializeField]
	ValbezoPathType m_PathType = ValbezoPathType.E_StandardPath;
	public enum ValbezoPathType
	{
		E_StandardPath,
		E_TunnelPath,
		E_TeleportPath
	};

	
	/// <summary>
	/// Iterator over this path's own spline. It is created once by CheckIterSpline and moved by
	/// DrawContour.
	/// </summary>
	BaseSpline.SplineIterator m_iter = null;
	UniSplineComponent m_splinecmp;

	/// <summary>
	/// Shared matrix indexed by ids, in which [from, to] holds the spline length of the from path.
	/// Its size is the id counter at the time it is built.
	/// </summary>
	static float[,] m_aDijkstraGraph;
	[SerializeField]
	int	m_DijsktraId = -1;
	bool m_bVisited = false;
		
	

	/// <summary>
	/// Maps path ids to their components. Zone ids are never added, so lookups for them fail.
	/// </summary>
	static Dictionary<int, ValbezoPath>	m_PathsByStartAndEndIndexes;
		
	/// <summary>
	/// Starts at 1, so id 0 is never assigned. The path walks below rely on this by stopping at 0.
	/// </summary>
	static int m_IdCounter =1;

	static readonly int MAXPOSSIBLENODE=1000;


	public delegate void HasBeenDestroyedCallback(ValbezoPath destroyedNode);
	public event HasBeenDestroyedCallback EarlyThisPathHasBeenDestroyed;
	public event HasBeenDestroyedCallback ThisPathHasBeenDestroyed;
	public static event HasBeenDestroyedCallback APathHasBeenDestroyed;

	public bool Destroyed
	{
		get
		{
			return bDestroyed;
		}
	}

	/// <summary>
	/// Repeated calls do nothing. The graph row is rewritten before any event fires, so handlers
	/// see the updated weights.
	/// </summary>
	public void DestroyThisPath()
	{
		if(!bDestroyed)
		{
			bDestroyed = true;
			UpdateDijstrakGraphForThisPath();
			FireDestroyEvent();
		}
	}

	/// <summary>
	/// Fires in a fixed order: the early per-instance event, then the per-instance event, then the
	/// static event shared by all paths.
	/// </summary>
	void FireDestroyEvent()
	{
		if(EarlyThisPathHasBeenDestroyed != null)
			EarlyThisPathHasBeenDestroyed(this);

		if(ThisPathHasBeenDestroyed != null)
			ThisPathHasBeenDestroyed(this);

		if(APathHasBeenDestroyed != null)
			APathHasBeenDestroyed(this);
	}

	public ValbezoPath[] NextPaths{
		get{return m_NextPaths;} 
		set{m_NextPaths = value;}
	}

	public DestinationZone[] ShootZones{
		get{return m_ShootZones;} 
	}

	public ValbezoPathType PathType{
		get{return m_PathType;} 
	}
	
	public UniSpline Spline
	{
		get{
			// Looks the component up by type name on each access and caches the result in
			// m_splinecmp.
			m_splinecmp = (UniSplineComponent)GetComponent("UniSplineComponent");
			if(	m_splinecmp != null)
				return m_splinecmp.Spline;
			
			return null;
		}
	}

	public float SplineWidth
	{
		get{
			return m_SplineWidth;
		}
	}

	/// <summary>
	/// Builds the matrix only once. Later calls return at once until DestroyDijkstraGraph clears
	/// it.
	/// </summary>
	static void BuildDijkstraGraph()
	{
		if(m_aDijkstraGraph==null)
			m_aDijkstraGraph = new float[m_IdCounter,m_IdCounter];
		else
			return;



		// Every path is visited from the outer loop, so edges are written even for paths not
		// reached through m_bVisited recursion.
		Object[] objs = FindSceneObjectsOfType(typeof(ValbezoPath));

		foreach(ValbezoPath obj in objs)
		{
			CheckChildrenForDijkstra(obj);
		}

	}


	static void DestroyDijkstraGraph()
	{
		m_aDijkstraGraph = null;
	}

	static void CheckChildrenForDijkstra(ValbezoPath CurCmp)
	{
		CurCmp.m_bVisited = true;
		// A destroyed path writes 0 instead of its spline length as the weight of its outgoing
		// edges.
		float fNodeDist = CurCmp.bDestroyed ? 0f : CurCmp.Spline.Length;
		foreach(ValbezoPath cmp in CurCmp.m_NextPaths)
		{
			if(!cmp)
				continue;
			m_aDijkstraGraph[CurCmp.m_DijsktraId,cmp.m_DijsktraId] = fNodeDist;
			
			if(!cmp.m_bVisited)
				CheckChildrenForDijkstra(cmp);
		}
		
		foreach(DestinationZone dest in CurCmp.m_ShootZones)
		{
			if(dest)
				m_aDijkstraGraph[CurCmp.m_DijsktraId,dest.m_DijsktraId] = fNodeDist;
		}
	}

	/// <summary>
	/// Rewrites only this path's outgoing row, using 0 when destroyed, and builds the whole matrix
	/// first if it does not exist yet.
	/// </summary>
	void UpdateDijstrakGraphForThisPath()
	{
		if(m_aDijkstraGraph == null)
			BuildDijkstraGraph();

		float fNodeDist;
		if(bDestroyed)
			fNodeDist= 0f;
		else
			fNodeDist = Spline.Length;

		foreach(ValbezoPath cmp in m_NextPaths)
		{
			if(!cmp)
				continue;
			m_aDijkstraGraph[m_DijsktraId,cmp.m_DijsktraId] = fNodeDist;
			
			if(!cmp.m_bVisited)
				CheckChildrenForDijkstra(cmp);
		}

		foreach(DestinationZone dest in m_ShootZones)
		{
			if(dest)
				m_aDijkstraGraph[m_DijsktraId,dest.m_DijsktraId] = fNodeDist;
		}
	}

	
	void Awake()
	{
		Init();


		// A serialized id other than -1 is kept. Zones shared by several paths get an id only from
		// the first path whose Awake reaches them.
		if(m_DijsktraId==-1)
		{
			m_DijsktraId = m_IdCounter;
			m_IdCounter++;
		}
		
		foreach(DestinationZone dest in m_ShootZones)
		{
			if(dest && dest.m_DijsktraId==-1)
			{
				dest.m_DijsktraId = m_IdCounter;
				m_IdCounter++;
			}
		}
		
		m_PathsByStartAndEndIndexes[m_DijsktraId]=this;
	}

	void Start ()
	{
		BuildDijkstraGraph();
	}

	void OnDestroy()
	{
		// Clears the shared matrix, so the next query rebuilds it from the paths still in the
		// scene.
		DestroyDijkstraGraph();
	}
	
	void Init(){
		CheckIterSpline();
		if(m_PathsByStartAndEndIndexes == null)
			m_PathsByStartAndEndIndexes = new Dictionary<int, ValbezoPath>();
		
	}
	public void CheckIterSpline()
	{
		if(m_iter == null){
			
			m_splinecmp = GetComponent<UniSplineComponent>();
			if(m_splinecmp == null)
				m_splinecmp = gameObject.AddComponent<UniSplineComponent>();

			m_iter = m_splinecmp.Spline.GetIterator();
			// Logs an error for any mode other than Once and forces Once on the spline.
			if(m_splinecmp.Spline.WrapMode != BaseSpline.SplineWrapMode.Once)
			{
				Debug.LogError(" Bade Wrap Mode Used ! "+ m_splinecmp.Spline.WrapMode + " " +m_splinecmp.ToString());
				m_splinecmp.Spline.WrapMode = BaseSpline.SplineWrapMode.Once;
			}
		}
	}

	
	/// <summary>
	/// Samples the spline at steps of Length/m_SplineGizmoDef and draws two border lines offset by
	/// half the width, perpendicular to the tangent. Positions are in local space through the gizmo
	/// matrix.
	/// </summary>
	void DrawContour( Color col, bool bDrawChild)
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = col;

		if(m_iter != null && m_SplineWidth > 0)
		{
			Vector3 prevPoint1 = m_iter.GetPosition();
			Vector3 prevPoint2 = prevPoint1;
			
			Vector3 prevPoint = prevPoint1;
			
			// With the default 60, the last sample is at 59/60 of the length.
			for(int i = 0; i < m_SplineGizmoDef - 1; i++)
			{
				if(i == 0)
				{
					m_iter.SetOffset(i*m_splinecmp.Spline.Length/m_SplineGizmoDef);
					prevPoint1 = m_iter.GetPosition();

					Vector3 t1,dt;
					t1 = m_iter.GetTangent();
					t1.y=0;
					dt = (Quaternion.Euler(0, 90, 0)*t1.normalized) ;
					dt.Normalize();
					dt.y = 0.0f;
					prevPoint2 = prevPoint1 + dt * (m_SplineWidth / 2);
					prevPoint1 -= dt * (m_SplineWidth / 2);
				}

				m_iter.SetOffset((i+1)*m_splinecmp.Spline.Length/m_SplineGizmoDef);
				Vector3 point1 = m_iter.GetPosition();	
				
				Vector3 t2,dt2;
				t2 = m_iter.GetTangent();
				dt2 = (Quaternion.Euler(0, 90, 0)*t2.normalized).normalized;
				point1 += dt2 * (m_SplineWidth / 2);
				Gizmos.DrawLine(prevPoint2, point1);
				prevPoint2 = point1;

				point1 -= dt2 * m_SplineWidth;
				Gizmos.DrawLine(prevPoint1, point1);	
				prevPoint1 = point1;
				prevPoint = point1;
			}
		}
		// Marker size grows with length up to 1: a length of 15 gives 0.5.
		float corpSize = Mathf.Min(1f, m_splinecmp.Spline.Length / 30); 
		
		BaseSpline.SplineIterator spliter = m_splinecmp.Spline.GetIterator();
		spliter.Reset();
		Vector3 pos = spliter.GetPosition()+transform.position;
		
		BaseSpline.SplineIterator spliterend = m_splinecmp.Spline.GetReverseIterator();
		spliterend.Reset();
		Vector3 posend = spliterend.GetPosition()+transform.position;
		
		if(bDrawChild)
		{
			if (m_NextPaths == null)
			{
				Debug.LogWarning("NextPath is undefined for "+name);
				return;
			}
			// Link positions are built by adding transform.position to spline points, so the
			// matrix is reset to identity.
			Gizmos.matrix = Matrix4x4.identity;

			Gizmos.color = Color.green;
			Gizmos.DrawCube (posend, Vector3.one * corpSize);

			for(int i = 0; i <m_NextPaths.Length; i++)
			{
				if(m_NextPaths[i] != null)
				{
					m_NextPaths[i].CheckIterSpline();
					BaseSpline.SplineIterator start_spliter = m_NextPaths[i].Spline.GetIterator();
					start_spliter.Reset();
					Vector3 start_pos = start_spliter.GetPosition()+m_NextPaths[i].transform.position;
					
					Gizmos.color = Color.blue;

					Gizmos.DrawLine (posend, start_pos);
					
					Gizmos.color = Color.red;
					Gizmos.DrawCube (start_pos, Vector3.one * corpSize);

				}	
			}

			for(int i = 0; i <m_ShootZones.Length; i++)
			{
				if(m_ShootZones[i] != null)
				{
					// The zone marker is flattened to y = 0.
					Vector3 shoot_pos = new Vector3(m_ShootZones[i].transform.position.x,0,m_ShootZones[i].transform.position.z);
					
					Gizmos.color = Color.red;
					Gizmos.DrawLine (posend, shoot_pos);
					
					Gizmos.color = Color.red;
					Gizmos.DrawCube (shoot_pos, Vector3.one * corpSize);

				}	
			}

		}
	}
	
	void OnDrawGizmos()
	{
		if(PathType == ValbezoPathType.E_TunnelPath || PathType == ValbezoPathType.E_TeleportPath)
		{
			CheckIterSpline();
			BaseSpline.SplineIterator start_spliter = m_splinecmp.Spline.GetIterator();
			start_spliter.Reset();
			Vector3 start_pos = start_spliter.GetPosition()+transform.position;
			
			BaseSpline.SplineIterator end_spliter = m_splinecmp.Spline.GetReverseIterator();
			end_spliter.Reset();
			Vector3 end_pos = end_spliter.GetPosition()+transform.position;

			if(PathType == ValbezoPathType.E_TunnelPath)
			{
				Gizmos.DrawIcon(start_pos,"TunnelIn.png",false);
				Gizmos.DrawIcon(end_pos,"TunnelOut.png",false);
			}
			else if(PathType == ValbezoPathType.E_TeleportPath)
			{
				Gizmos.DrawIcon(start_pos,"teleport.png",false);
				Gizmos.DrawIcon(end_pos,"teleport.png",false);
			}
		}

	}

	void OnDrawGizmosSelected()
	{
		Init();
		 // DrawingGizmo is set on the spline only while the contour is drawn.
		 m_splinecmp.Spline.DrawingGizmo = true;
		  DrawContour(Color.green,true);
		 m_splinecmp.Spline.DrawingGizmo = false;
	}
	

	/// <summary>
	/// Returns the first path to take toward nDestId. The loop follows predecessors back until it
	/// reaches the node whose predecessor is this path. For this(1) → 3 → 5 and a destination of 5:
	/// path[5] is 3, path[3] is 1, so the component with id 3 is returned. Returns null when that
	/// id is not a path.
	/// </summary>
	public ValbezoPath ComputeNextDestination(int nDestId)
	{
		if(m_aDijkstraGraph == null)
			BuildDijkstraGraph();
		
		DijkstraAlg.Dijkstra dijk = new DijkstraAlg.Dijkstra(ref m_aDijkstraGraph, m_DijsktraId);
		
		int lastNode=nDestId;
		if(dijk.path[lastNode]==m_DijsktraId)	// directly connected
		{
			lastNode= dijk.path[lastNode];
		}
		else{
			for(;lastNode>0 && dijk.path[lastNode]!=m_DijsktraId;lastNode=dijk.path[lastNode]);
			}
		
		ValbezoPath newDest;
		bool result = m_PathsByStartAndEndIndexes.TryGetValue(lastNode,out newDest);
		if(result)
		{
			return newDest;
		}
		return null;
	}	
	
	public bool IsNodeAccessible(int nNodeId)
	{
		if(m_aDijkstraGraph == null)
			BuildDijkstraGraph();		
	
		DijkstraAlg.Dijkstra dijk = new DijkstraAlg.Dijkstra(ref m_aDijkstraGraph, m_DijsktraId);
		
		if(m_DijsktraId == nNodeId)
			return true;
		
		int lastNode=nNodeId;
		// The walk stops at 0 when no predecessor leads back to this path, so any result above 0
		// means the node can be reached.
		for(;lastNode>0 && dijk.path[lastNode]!=m_DijsktraId ;lastNode=dijk.path[lastNode]);
	
		if(lastNode > 0 )
			return true;
		
		return false;
	}	
	

	/// <summary>
	/// Returns this path followed by the path components met while walking back from nNodeId, with
	/// the first hop last; zone ids are skipped. Returns an empty list when the node cannot be
	/// reached.
	/// </summary>
	public List<ValbezoPath> GetPathAccessibility(int nNodeId)
	{
		if(m_aDijkstraGraph == null)
			BuildDijkstraGraph();
		
		ValbezoPath newDest;
		List<ValbezoPath> path = new List<ValbezoPath>();
		DijkstraAlg.Dijkstra dijk = new DijkstraAlg.Dijkstra(ref m_aDijkstraGraph, m_DijsktraId);
		
		path.Add(this);
		if(m_DijsktraId == nNodeId)
		{
			return path;
		}
		
		int lastNode=nNodeId;
		for(;lastNode>0 && dijk.path[lastNode]!=m_DijsktraId ;lastNode=dijk.path[lastNode])
		{
			bool result = m_PathsByStartAndEndIndexes.TryGetValue(lastNode,out newDest);
			if(result)
				path.Add(newDest);
		}
		if(lastNode > 0 )
		{
			bool result = m_PathsByStartAndEndIndexes.TryGetValue(lastNode,out newDest);
			if(result)
				if(!path.Contains(newDest))
					path.Add(newDest);

			return path;
		}
		
		path.Clear();
		return path;
	}	
	
}
