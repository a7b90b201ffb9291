// Stand-in for Unity's art and animation: renderers, sprites, textures, Animator and ParticleSystem keep their state but draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class ParticleSystemRenderer : Renderer { }

	/// <summary>Emits nothing; remembers whether it is playing.</summary>
	public class ParticleSystem : Component
	{
		[SerializeField] bool m_Playing;

		public bool isPlaying { get { return m_Playing; } }
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	/// <summary>Plays named states: a state runs for <see cref="ClipLength"/> seconds of game time, then the animator is back in "Empty".</summary>
	public class Animator : Behaviour
	{
		public const float ClipLength = 0.5f;
		const string Idle = "Empty";

		[SerializeField] RuntimeAnimatorController m_Controller;
		[SerializeField] string m_State = Idle;
		[SerializeField] float m_StateStart;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; m_State = Idle; }
		}

		public void Play(string stateName)
		{
			m_State = stateName;
			m_StateStart = Time.time;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			// Every state ends after the fixed ClipLength of game time, and layerIndex is ignored;
			// Unity times a state by its clip and the controller's transitions, per layer.
			float t = (Time.time - m_StateStart) / ClipLength;
			if (m_State != Idle && t >= 1f) m_State = Idle;
			return new AnimatorStateInfo(m_State);
		}
	}

	public struct AnimatorStateInfo
	{
		readonly string mName;

		internal AnimatorStateInfo(string name) { mName = name; }

		public bool IsName(string name) { return mName == name; }
	}

	public class Sprite : Object { internal Sprite() { } }
	public class Texture : Object
	{
		public int width;
		public int height;
		internal Texture() { }
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Material : Object { internal Material() { } }
	public class AudioClip : Object { internal AudioClip() { } }
	public class Font : Object { internal Font() { } }
	public class AnimationClip : Object { internal AnimationClip() { } }
	public class RuntimeAnimatorController : Object { internal RuntimeAnimatorController() { } }
}
