// Stand-in for the game engine's navigation (UnityEngine.AI): the ground is a plane at y = 0 and an
// agent walks straight toward its destination.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        [System.NonSerialized] private Vector3? target;

        public Vector3 velocity { get; private set; }

        /// <summary>The point on the ground plane the agent walks to.</summary>
        public Vector3 destination
        {
            get => target ?? transform.position;
            set => target = new Vector3(value.x, 0, value.z);
        }

        /// <summary>Moves straight toward the destination at speed, turning to face where it goes.</summary>
        internal override void Tick()
        {
            var from = transform.position;
            var to = Vector3.MoveTowards(from, destination, speed * Time.deltaTime);
            var move = to - from;
            velocity = move / Time.deltaTime;
            move.y = 0;
            if (move.sqrMagnitude > 1e-10f)
            {
                transform.rotation = Quaternion.LookRotation(move);
            }
            transform.position = to;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Hits the ground plane when the point is within maxDistance of it.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0, sourcePosition.z) };
            return Mathf.Abs(sourcePosition.y) <= maxDistance;
        }
    }
}
