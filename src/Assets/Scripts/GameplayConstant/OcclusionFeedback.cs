/*
 * Builds an outline shell for an object by copying a mesh, pushing each vertex outward along its
 * normal and negating the normals. The copy becomes a hidden child that is shown and recoloured
 * over time when LaunchFeedback is called. Update adds the elapsed time and asks
 * CoverFeedbackManager for the colour until the manager reports the animation finished, then hides
 * the shell. Start needs CoverFeedbackManager.Instance to exist, because it copies the manager's
 * material. Leaving the scene clears the mesh reference, which stops both Update and further
 * launches.
 */
using UnityEngine;
using System.Collections.Generic;

public class OcclusionFeedback : MonoBehaviour, IMeshExposer
{
    [SerializeField]
    protected Mesh _originalMesh = null;
    public Mesh OriginalMesh { get { return _originalMesh; } }

    private Material _localOutlineMaterial = null;
    private GameObject _localOutlineObject;
    public GameObject LocalOutlineObject { get { return _localOutlineObject; } }

    private bool _playing = false;
    private float _timeAccu = 0f;

    /// <summary>
    /// Offset along each unit normal, in mesh units, so the shell sits 0.01 outside the source
    /// surface.
    /// </summary>
    private float _thickness = 0.01f;

    void Start()
    {
        InitMesh();
        ExtraStart();
    }
    protected virtual void ExtraStart() { }

    void Update()
    {
        // A null mesh means either none was assigned or the scene is exiting. In both cases
        // nothing animates.
        if(_originalMesh != null && !InGameScene.Paused)
        {
            if (_playing)
            {
                _timeAccu += Time.deltaTime;
                if (CoverFeedbackManager.Instance.IsCoverFeedbackFinished(_timeAccu))
                {
                    _playing = false;
                    _localOutlineObject.SetActive(false);
                }
                else
                {
                    _localOutlineMaterial.SetColor("_Color", CoverFeedbackManager.Instance.GetCoverFeedbackColor(_timeAccu));
                }
            }
        }

    }

    protected void InitMesh()
    {
        if (_originalMesh == null)
        {
            return;
        }
        var mesh = new Mesh();
        var verticesList = new List<Vector3>();
        var normalsList = new List<Vector3>();
        var trianglesList = new List<int>();
        verticesList.AddRange(_originalMesh.vertices);
        normalsList.AddRange(_originalMesh.normals);
        trianglesList.AddRange(_originalMesh.triangles);
        for(var i = 0; i < verticesList.Count; i++)
        {
            // Indexes normals by vertex, so the normal list must be at least as long as the vertex
            // list.
            verticesList[i] += normalsList[i].normalized * _thickness;
            normalsList[i] = -normalsList[i];
        }
        mesh.vertices = verticesList.ToArray();
        mesh.normals = normalsList.ToArray();
        mesh.triangles = trianglesList.ToArray();

        _localOutlineObject = new GameObject();
        _localOutlineObject.transform.rotation = transform.rotation;
        _localOutlineObject.transform.parent = transform;
        _localOutlineObject.transform.localPosition = Vector3.zero;
        _localOutlineObject.transform.localScale = Vector3.one;
        var meshFilter = _localOutlineObject.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;
        var meshRenderer = _localOutlineObject.AddComponent<MeshRenderer>();
        // Each object gets its own material copy, so SetColor on one outline leaves the manager's
        // material and other outlines untouched.
        _localOutlineMaterial = Instantiate(CoverFeedbackManager.Instance.OutlineMaterial) as Material;
        meshRenderer.material = _localOutlineMaterial;
        _localOutlineObject.SetActive(false);
        // Removed again in OnStartExitScene.
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
    }

    public void LaunchFeedback()
    {
        if (_originalMesh == null)
        {
            return;
        }
        _playing = true;
        _timeAccu = 0f;
        _localOutlineObject.SetActive(true);
        _localOutlineMaterial.SetColor("_Color", CoverFeedbackManager.Instance.GetCoverFeedbackColor(_timeAccu));
    }

    public void LaunchFeedbackContinuous()
    {
        if (!_playing)
        {
            LaunchFeedback();
        }
        else
        {
            // A repeat call while playing rewinds any time past CoverFeedbackPeek back to it, so
            // steady calls keep the outline from finishing. For example, with a peak of 0.05 and a
            // time of 0.3, the time goes back to 0.05. Times before the peak are left to keep
            // rising.
            if (_timeAccu > CoverFeedbackManager.Instance.CoverFeedbackPeek)
            {
                _timeAccu = CoverFeedbackManager.Instance.CoverFeedbackPeek;
            }
        }
    }

    void OnStartExitScene()
    {
        // With the mesh cleared, Update and LaunchFeedback no longer touch the outline object.
        _originalMesh = null;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }
}
