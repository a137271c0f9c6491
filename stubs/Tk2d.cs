// Stand-in for the 2D Toolkit plug-in's text mesh and animated sprite, which are not here. Nothing
// is drawn: the text mesh keeps its text, and the sprite remembers the clip it was told to play and
// counts its plays, as each play starts the clip over.
using UnityEngine;

public class tk2dTextMesh : Component
{
	public string text;

	/// <summary>Would rebuild the mesh from the text; there is no mesh here.</summary>
	public void Commit()
	{
	}
}

public class tk2dAnimatedSprite : Component
{
	public delegate void AnimationCompleteDelegate(tk2dAnimatedSprite sprite, int clipId);

	public AnimationCompleteDelegate animationCompleteDelegate;

	public string clipName { get; private set; }

	public int plays { get; private set; }

	public void Play(string name)
	{
		clipName = name;
		plays++;
	}
}
