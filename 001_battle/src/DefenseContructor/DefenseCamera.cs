/*
 * Drives the defense editor camera from touch gestures. Pinch changes height, and drag moves it
 * sideways. Handlers only update target values (position, pitch, yaw and horizontal speed), and
 * LateUpdate eases the real transform toward them each frame. Height also sets the depth, pitch
 * and drag speed through the two animation curves. The class registers itself in a static
 * reference on Awake. It subscribes to the shared gesture recognizers in OnEnable and unsubscribes
 * in OnDisable, so GesturesListeners.thisStatic must exist whenever the camera is enabled or
 * disabled.
 */
using UnityEngine;

namespace DefenseContructor
{
    [RequireComponent(typeof(Camera))]
    public class DefenseCamera : MonoBehaviour
    {
        const float const_target_lerp_speed = 4f;

        public static DefenseCamera thisStatic;

        public Vector3 topPosition;
        public Vector3 bottomPosition;

        /// <summary>
        /// Both curves map height progress (0 at the bottom, 1 at the top) to an interpolation
        /// factor, one for depth z and one for pitch.
        /// </summary>
        public AnimationCurve z_interpolation;
        public AnimationCurve angle_interpolation;

        [System.NonSerialized]
        public Vector3 target_position;
        [System.NonSerialized]
        public Quaternion target_rotation;
        [System.NonSerialized]
        public Quaternion target_rotation_y;
        [System.NonSerialized]
        public float x_speed;

        /// <summary>
        /// When this is false, gestures are ignored, but LateUpdate still moves the camera toward
        /// its current target.
        /// </summary>
        public bool input_enabled = true;

        [System.NonSerialized]
        public float target_lerp_speed = const_target_lerp_speed;

        private Vector3 topRotation = new Vector3(65, 0, 0);
        private Vector3 bottomRotation = new Vector3(45, 0, 0);

        private Vector3 leftRotation = new Vector3(0, -15, 0);
        private Vector3 rightRotation = new Vector3(0, 15, 0);

        /// <summary>
        /// Horizontal drag speed grows with height, so a finger drag covers more ground when the
        /// camera is higher.
        /// </summary>
        private float bottomSpeed = 0.04f;
        private float topSpeed = 0.08f;

        public static float GetProgress(float height, float bottom, float top)
        {
            // The result is 0 at bottom and 1 at top. For example, bottom 10, top 30 and height 20
            // give 0.5, which sets x_speed to 0.06.
            return (height - bottom) / (top - bottom);
        }

        /// <summary>
        /// This snaps the camera to its target at once, with no easing.
        /// </summary>
        public void SetToDesired()
        {
            transform.position = target_position;
            transform.rotation = target_rotation_y * target_rotation;
        }

        /// <summary>
        /// This recomputes every derived target from the clamped x and y. The yaw goes from -15
        /// degrees at the left x limit to +15 degrees at the right one.
        /// </summary>
        public void ClampTarget()
        {
            target_position.x = Mathf.Clamp(target_position.x, bottomPosition.x, topPosition.x);
            target_position.y = Mathf.Clamp(target_position.y, bottomPosition.y, topPosition.y);

            float progress = GetProgress(target_position.y, bottomPosition.y, topPosition.y);
            x_speed = Mathf.Lerp(bottomSpeed, topSpeed, progress);
            target_position.z = Mathf.Lerp(bottomPosition.z, topPosition.z, z_interpolation.Evaluate(progress));
            target_rotation = Quaternion.Slerp(Quaternion.Euler(bottomRotation), Quaternion.Euler(topRotation), angle_interpolation.Evaluate(progress));
            target_rotation_y = Quaternion.Slerp(Quaternion.Euler(leftRotation), Quaternion.Euler(rightRotation), (target_position.x - bottomPosition.x) / (topPosition.x - bottomPosition.x));
        }

        void Awake()
        {
            thisStatic = this;
        }

        void OnEnable()
        {
            // The target starts from wherever the camera currently is, so enabling the camera does
            // not make it jump.
            target_position = transform.position;
            ClampTarget();

            var pinch = GesturesListeners.thisStatic.pinchRecognizer;
            pinch.OnGesture += PinchHandler;

            var drag = GesturesListeners.thisStatic.dragRecognizer;
            drag.OnGesture += DragHandler;
        }

        void OnDisable()
        {
            var pinch = GesturesListeners.thisStatic.pinchRecognizer;
            pinch.OnGesture -= PinchHandler;

            var drag = GesturesListeners.thisStatic.dragRecognizer;
            drag.OnGesture -= DragHandler;
        }

        void PinchHandler(PinchGesture gesture)
        {
            if (!input_enabled)
                return;

            if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                // A positive pinch delta lowers the camera by delta × 0.1. Depth, pitch and speed
                // are then rederived from the new height.
                target_position.y = Mathf.Clamp(target_position.y - gesture.Delta * 0.1f, bottomPosition.y, topPosition.y);

                float progress = GetProgress(target_position.y, bottomPosition.y, topPosition.y);
                x_speed = Mathf.Lerp(bottomSpeed, topSpeed, progress);
                target_position.z = Mathf.Lerp(bottomPosition.z, topPosition.z, z_interpolation.Evaluate(progress));
                target_rotation = Quaternion.Slerp(Quaternion.Euler(bottomRotation), Quaternion.Euler(topRotation), angle_interpolation.Evaluate(progress));

                target_lerp_speed = const_target_lerp_speed;
            }
        }

        void DragHandler(DragGesture gesture)
        {
            if (!input_enabled)
                return;

            if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                target_lerp_speed = const_target_lerp_speed;

                // The camera moves opposite to the finger, scaled by the height-based x_speed, and
                // stays between the left and right limits.
                target_position.x = Mathf.Clamp(target_position.x - gesture.DeltaMove.x * x_speed, bottomPosition.x, topPosition.x);

                target_rotation_y = Quaternion.Slerp(
                    Quaternion.Euler(leftRotation), 
                    Quaternion.Euler(rightRotation), 
                    (target_position.x - bottomPosition.x) / (topPosition.x - bottomPosition.x));
            }
        }
        
        void LateUpdate()
        {
            // Unscaled time keeps the easing running when the game's time scale is changed or
            // paused. The step fraction is deltaTime × 4 at the default speed.
            transform.position = Vector3.Lerp(transform.position, target_position, Time.unscaledDeltaTime * target_lerp_speed);
            transform.rotation = Quaternion.Slerp(transform.rotation, target_rotation_y * target_rotation, Time.unscaledDeltaTime * target_lerp_speed);
        }
    }
}
