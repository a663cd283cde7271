using System.Reflection;
using UnityEngine;

// What a level scene (Level_NNN_V, not in the repository) holds for a round, built into the loaded level beside the
// main scene: the room (Room, tagged Level), its input area (SetInputArea) and the win box (WinBoxTrigger, BoxPlayAnimation)
// under a holder with the box's glow.
public sealed class LevelRoom
{
	public readonly GameObject Root, InputArea, WinBox;

	public LevelRoom()
	{
		Root = new GameObject("Level", typeof(Room));
		Root.tag = "Level";
		InputArea = Child(Root, "InputArea", typeof(MeshRenderer), typeof(Animator), typeof(SetInputArea));
		InputArea.tag = "InputArea";
		InputArea.layer = LayerMask.NameToLayer("InputArea");
		GameObject box = Child(Root, "Box");
		Child(box, "Glow", typeof(ParticleSystem));
		WinBox = Child(box, "WinBox", typeof(BoxCollider), typeof(Animator), typeof(WinBoxTrigger), typeof(BoxPlayAnimation));
		WinBox.tag = "WinBox";
		Set(WinBox.GetComponent<BoxPlayAnimation>(), "currentAnimator", WinBox.GetComponent<Animator>());
		Set(WinBox.GetComponent<WinBoxTrigger>(), "Ball_Goal_Fx", Child(box, "Ball_Goal_Fx"));
		Set(WinBox.GetComponent<WinBoxTrigger>(), "Ball_GoldenGoal_Fx", Child(box, "Ball_GoldenGoal_Fx"));
	}

	// Reports a contact of the ball with the win box as the engine does.
	public void Hit(GameObject ball) { WinBox.SendMessage("OnCollisionEnter", new Collision(ball.GetComponent<Collider>())); }

	static GameObject Child(GameObject parent, string name, params System.Type[] components)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		foreach (System.Type type in components) child.AddComponent(type);
		return child;
	}

	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}
}
