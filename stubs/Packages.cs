// Stand-ins for the engine packages the game uses: the text package (TMPro), the camera package
// (Cinemachine) and the on-screen joystick (global Joystick, whose Direction the host sets).
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : Behaviour
    {
        public Transform Follow;
        public LensSettings m_Lens;
    }
}

public class Joystick : MonoBehaviour
{
    public Vector2 Direction { get; set; }
}
