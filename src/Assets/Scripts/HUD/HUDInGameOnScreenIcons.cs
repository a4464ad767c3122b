using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD's border icons: while DisplayBorderIcons is on, each enemy still fighting outside the 3D view gets an
/// icon on the border of the view, on the side where it is (in the HUD's refPanelForBorderIcons).
/// WaveManager turns them off when the mission ends and on again when the player continues.
/// </summary>
public class HUDInGameOnScreenIcons : MonoBehaviour
{
    [SerializeField]
    private UIAtlas _atlas = null;

    [SerializeField]
    private string _enemyIconSpriteName = "HUD_EnemyIcon";

    // UI pixels between an icon and the border of the view
    [SerializeField]
    private float _borderMargin = 32f;

    private bool _displayBorderIcons = true;

    private HUDInGameBFFControl _hud;
    private readonly List<UISprite> _icons = new List<UISprite>();

    public bool DisplayBorderIcons
    {
        get { return _displayBorderIcons; }
        set
        {
            _displayBorderIcons = value;
            if (!_displayBorderIcons)
            {
                HideIconsFrom(0);
            }
        }
    }

    void Awake()
    {
        _hud = GetComponent<HUDInGameBFFControl>();
    }

    void LateUpdate()
    {
        if (!_displayBorderIcons)
        {
            return;
        }

        int shown = 0;

        CameraController cameraController = CameraController.Instance;
        Camera view = cameraController != null ? cameraController.GetComponent<Camera>() : null;
        UIPanel panel = _hud != null ? _hud.refPanelForBorderIcons : null;
        UIRoot root = (UIRoot)FindObjectOfType(typeof(UIRoot));

        if (view != null && panel != null && root != null)
        {
            Matrix4x4 worldToView = view.transform.worldToLocalMatrix;
            Rect rect = view.rect;

            // the view's half size as slopes, from the ray through its top right corner
            Vector3 corner = worldToView.MultiplyVector(view.ScreenPointToRay(new Vector3((rect.x + rect.width) * Screen.width, (rect.y + rect.height) * Screen.height, 0f)).direction);
            float slopeX = corner.x / corner.z;
            float slopeY = corner.y / corner.z;

            // the view in UI pixels (from the centre of the screen)
            float pixelToUI = (float)root.activeHeight / Screen.height;
            float centreX = ((rect.x + rect.width * 0.5f) * Screen.width - Screen.width * 0.5f) * pixelToUI;
            float centreY = ((rect.y + rect.height * 0.5f) * Screen.height - Screen.height * 0.5f) * pixelToUI;
            float halfWidth = Mathf.Max(0f, rect.width * Screen.width * 0.5f * pixelToUI - _borderMargin);
            float halfHeight = Mathf.Max(0f, rect.height * Screen.height * 0.5f * pixelToUI - _borderMargin);

            foreach (Character enemy in FindObjectsOfType(typeof(Character)))
            {
                if (enemy.CharacterState == Character.ECharacterState.E_CHARACTER_STATE_DYING)
                {
                    continue;
                }

                Vector3 p = worldToView.MultiplyPoint3x4(enemy.transform.position);

                // where it is, in view units: -1..1 across the view when in front of the camera
                float x;
                float y;
                if (p.z > 0f)
                {
                    x = p.x / p.z / slopeX;
                    y = p.y / p.z / slopeY;
                    if (Mathf.Abs(x) <= 1f && Mathf.Abs(y) <= 1f)
                    {
                        continue;
                    }
                }
                else
                {
                    // behind the camera: only its side counts
                    x = p.x / slopeX;
                    y = p.y / slopeY;
                    if (x == 0f && y == 0f)
                    {
                        y = -1f;
                    }
                }

                // brought back onto the border of the view
                float outside = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
                x /= outside;
                y /= outside;

                UISprite icon = GetIcon(shown++, panel);
                icon.transform.position = root.transform.TransformPoint(new Vector3(centreX + x * halfWidth, centreY + y * halfHeight, 0f));
            }
        }

        HideIconsFrom(shown);
    }

    private UISprite GetIcon(int index, UIPanel panel)
    {
        if (index == _icons.Count)
        {
            UISprite created = NGUITools.AddSprite(panel.gameObject, _atlas, _enemyIconSpriteName);
            created.name = "BorderIcon" + index;
            _icons.Add(created);
        }

        UISprite icon = _icons[index];
        if (!icon.gameObject.activeSelf)
        {
            icon.gameObject.SetActive(true);
        }
        return icon;
    }

    private void HideIconsFrom(int index)
    {
        for (int i = index; i < _icons.Count; ++i)
        {
            if (_icons[i] != null && _icons[i].gameObject.activeSelf)
            {
                _icons[i].gameObject.SetActive(false);
            }
        }
    }
}
