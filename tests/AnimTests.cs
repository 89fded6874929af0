using System.Collections.Generic;
using System.Linq;
using UnityCommon.Anim2D;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which the shared static Engine state needs;
/// the constructor resets it before each test.
/// </summary>
[Collection("Engine")]
public class AnimTests
{
    public AnimTests() { Engine.Reset(); }

    // frames sprites shown at 10 frames a second (3 game frames each at 30 fps)
    static AnimData2D Anim(string name, int frames, bool loop = true)
    {
        AnimData2D data = ScriptableObject.CreateInstance<AnimData2D>();
        data.name = name;
        data.frameRate = 10f;
        data.loop = loop;
        data.frames = Enumerable.Range(0, frames)
            .Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        return data;
    }

    [Fact]
    public void ChainerPlaysItsAnimsInTurnAndWraps()
    {
        GameObject go = new GameObject("chain");
        AnimRenderer2D renderer = go.AddComponent<AnimRenderer2D>();
        AnimChainer chainer = go.AddComponent<AnimChainer>();
        AnimData2D a = Anim("a", 2), b = Anim("b", 3, false), c = Anim("c", 1);
        chainer.anims = new List<AnimData2D> { a, b, c };

        var shown = new List<string>();
        // A name is added only when it differs from the last one, so the list records the order of
        // anims, not how long each ran.
        for (int i = 0; i < 28; i++)
        {
            Engine.Frame();
            string name = renderer.AnimController.Data.name;
            if (shown.Count == 0 || shown[shown.Count - 1] != name) shown.Add(name);
        }
        // a for 0.2 s, b for 0.3 s, c for 0.1 s, then a again (the looping ones play once)
        Assert.Equal(new[] { "a", "b", "c", "a", "b" }, shown);
        // Twenty-eight frames reach b a second time without finishing it, so the renderer still
        // shows one of b's sprites.
        Assert.Same(b.frames[1], renderer.sprite);
    }

    [Fact]
    public void LoopingAnimIsNeverDoneUnlessLoopIsIgnored()
    {
        GameObject go = new GameObject("anim");
        AnimRenderer2D renderer = go.AddComponent<AnimRenderer2D>();
        AnimData2D walk = Anim("walk", 2);
        int done = 0, loops = 0;
        renderer.SetAnimData(walk, -1f, () => done++, () => loops++);
        Engine.RunFrames(9); // 1.5 loops of 0.2 s
        Assert.Equal((false, 0, 1, walk.frames[1]), (renderer.AnimController.IsAnimationDone, done, loops, renderer.sprite));

        // On a looping anim this makes the next frame end it: the done callback runs once and the
        // sprite stays where it was.
        renderer.AnimController.ForceIgnoreLoop = true;
        Engine.Frame();
        Assert.Equal((true, 1, walk.frames[1]), (renderer.AnimController.IsAnimationDone, done, renderer.sprite));
    }
}
