// Stand-in for Unity: colliders and raycast hits, mesh filters, renderers, canvas groups and a minimal Animator.

namespace UnityEngine
{
    public class Collider : Component { }

    /// <summary>Settable here so that a test can make one.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public int triangleIndex { get; set; }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>Unity hands out an instance copy; here it is the shared mesh.</summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];

        /// <summary>A copy of the material slots (never null).</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>Unity instantiates the materials; here they are the shared ones.</summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        /// <summary>The first material slot; setting it fills the first slot, making one if there is none.</summary>
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = value; }
    }

    public struct AnimatorStateInfo
    {
        readonly string stateName;
        readonly float time;

        public AnimatorStateInfo(string stateName, float normalizedTime) { this.stateName = stateName; time = normalizedTime; }

        /// <summary>Time in the state: 1 per second since it was entered (it keeps growing past 1).</summary>
        public float normalizedTime => time;
    }

    /// <summary>No controller: a state is just a name. Play(name) and SetTrigger(name) both enter the
    /// state of that name at normalizedTime 0 at once (no transitions), and normalizedTime advances
    /// with Time.deltaTime over one second on each frame the Animator updates.</summary>
    public class Animator : Behaviour
    {
        // Run-time state: a clone starts afresh, as in Unity.
        [System.NonSerialized] string m_State = "";
        [System.NonSerialized] float m_NormalizedTime;

        /// <summary>Not Unity API: the name of the current state ("" before any was entered).</summary>
        public string currentStateName => m_State;

        public void Play(string stateName) { Enter(stateName); }
        public void SetTrigger(string name) { Enter(name); }
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(m_State, m_NormalizedTime);

        void Enter(string stateName)
        {
            m_State = stateName ?? "";
            m_NormalizedTime = 0f;
        }

        void Update()
        {
            m_NormalizedTime += Time.deltaTime;
        }
    }
}
