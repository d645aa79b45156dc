// Stand-in for NGUI's UICamera: the UI's event source. Nothing polls input here: the host (or a test) taps an object with UICamera.Tap, which sends it OnPress(true), OnPress(false) and OnClick as NGUI does.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    // Stand-in for NGUI's UICamera.MouseOrTouch: the state of the touch being processed.
    public class MouseOrTouch
    {
        public Vector2 pos;
        public GameObject current;
        public GameObject pressed;
    }

    public static List<UICamera> list = new List<UICamera>();

    // Set while an event is being delivered.
    public static UICamera current;
    public static Camera currentCamera;
    public static MouseOrTouch currentTouch;

    public static Vector2 lastTouchPosition = Vector2.zero;
    public static RaycastHit lastHit;
    public static GameObject hoveredObject;
    public static GameObject selectedObject;

    public LayerMask eventReceiverMask = -1;

    Camera mCam;

    public Camera cachedCamera
    {
        get
        {
            if (mCam == null) mCam = GetComponent<Camera>();
            return mCam;
        }
    }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    protected virtual void OnDisable() { list.Remove(this); }

    // Whether a UI collider lies under the screen position, through the UI cameras' rays; the hit is
    // kept in lastHit and its object becomes the hovered one.
    public static bool Raycast(Vector3 inPos)
    {
        foreach (UICamera uiCam in list.ToArray())
        {
            if (uiCam == null || !uiCam.enabled || !uiCam.gameObject.activeInHierarchy) continue;
            Camera cam = uiCam.cachedCamera;
            if (cam == null || !cam.enabled) continue;
            Ray ray = cam.ScreenPointToRay(inPos);
            int mask = cam.cullingMask & (int)uiCam.eventReceiverMask;
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit) && hit.collider != null && (mask & (1 << hit.collider.gameObject.layer)) != 0)
            {
                lastHit = hit;
                hoveredObject = lastHit.collider.gameObject;
                currentCamera = cam;
                return true;
            }
        }
        return false;
    }

    // The enabled UI camera that draws the layer (one without a Camera draws every layer).
    static UICamera FindFor(int layer)
    {
        foreach (UICamera uiCam in list)
        {
            if (uiCam == null || !uiCam.enabled || !uiCam.gameObject.activeInHierarchy) continue;
            Camera cam = uiCam.cachedCamera;
            if (cam == null || (cam.enabled && (cam.cullingMask & (1 << layer)) != 0)) return uiCam;
        }
        return null;
    }

    // Sends funcName(obj) to the object when it is active.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // Taps the object as a finger would: press, release and click, with currentTouch at the object's
    // screen position. No tap (false) reaches an inactive object, one whose collider is off, a
    // disabled UIButton, or an object no enabled UI camera draws.
    public static bool Tap(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return false;
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) return false;

        UICamera uiCamera = FindFor(go.layer);
        if (uiCamera == null) return false;
        current = uiCamera;
        currentCamera = uiCamera.cachedCamera;
        Vector2 pos = currentCamera != null ? (Vector2)currentCamera.WorldToScreenPoint(go.transform.position) : lastTouchPosition;
        currentTouch = new MouseOrTouch { pos = pos, current = go, pressed = go };
        lastTouchPosition = pos;
        hoveredObject = go;
        try
        {
            Notify(go, "OnPress", true);
            selectedObject = go;
            Notify(go, "OnPress", false);
            Notify(go, "OnClick", null);
        }
        finally
        {
            currentTouch = null;
            current = null;
        }
        return true;
    }
}
