using System;
using UnityEngine;

//! A finger (or the mouse) moving on the screen
public class Swipe
{
    public Vector3 pos;             //!< Screen position
    public Vector3 offset;          //!< Movement since the last frame
    public float magnitude;         //!< 0 to 1: the movement against a share of the screen
    public float directionAngle;    //!< Signed degrees round the screen centre
}

public class InputController : MonoBehaviour
{
    private const float StepScreenQuota = 0.06f;    //!< Share of the screen a full swing moves when no player is in scene

    #region Public state
    [NonSerialized]
    public Swipe first = new Swipe();
    [NonSerialized]
    public int touchCount;
    #endregion
    #region Private state
    private bool pressed;
    private bool pressedOnButton;
    #endregion

    void Update()
    {
        bool down = Input.touchCount > 0 || Input.GetMouseButton(0);
        Vector3 pos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
        touchCount = Input.touchCount > 0 ? Input.touchCount : (down ? 1 : 0);

        // a press that starts on a button presses it, any other is a swipe
        if (down && !pressed)
        {
            RaycastHit hit;
            // A press counts as a button press only if a ray from the HUD camera hits a collider
            // on the press's first frame. The result holds until release.
            pressedOnButton = Physics.Raycast(Global.hud.cam.ScreenPointToRay(pos), out hit);
            if (pressedOnButton)
                Global.hud.OnPress(hit.collider);
            first.pos = pos;
        }
        pressed = down;

        first.offset = Vector3.zero;
        first.magnitude = 0;
        first.directionAngle = 0;
        // While released, or while a press that began on a button is held, offset, magnitude and
        // angle stay zero.
        if (!down || pressedOnButton) return;

        Vector3 center = new Vector3(0.5f * Screen.width, 0.5f * Screen.height, 0);
        Vector3 from = first.pos - center, to = pos - center;
        float quota = Game.player != null ? Game.player.swingStepScreenQuota : StepScreenQuota;

        first.offset = pos - first.pos;
        // Example: a quota of 0.06 on a 1000 pixel high screen makes 60 pixels of movement in one
        // frame a full 1, and 30 pixels give 0.5.
        first.magnitude = Mathf.Clamp01(first.offset.magnitude / (quota * Screen.height));
        // Signed angle from the last to the current position round the screen centre, from the
        // cross and dot products. Positive is counter-clockwise on screen.
        first.directionAngle = Mathf.Atan2(from.x * to.y - from.y * to.x, Vector3.Dot(from, to)) * Mathf.Rad2Deg;
        // Stored so that next frame's offset covers a single frame.
        first.pos = pos;
    }
}
