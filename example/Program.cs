// The Unity host's part: builds the sample content, points the engine at it and at a save folder,
// loads the scene, runs frames, taps through the splash and prints what the game did.
using System;
using System.IO;
using System.Linq;
using UI.Menus.Components;
using UnityEngine;

TextWriter output = Console.Out;
Console.SetOut(TextWriter.Null); // the engine's log; its errors are printed at the end
string content = SampleContent.Build(Path.Combine(Path.GetTempPath(), "colouring-book-" + Guid.NewGuid().ToString("N")));
Scene.Use(content, Path.Combine(Path.GetTempPath(), "colouring-book-saves"));
Scene scene = Scene.Load();
Engine.RunUntil(() => scene.splash.tapToContinue.activeSelf);
foreach (string status in scene.statuses)
	output.WriteLine("splash: " + status);
output.WriteLine("tap");
Engine.Click(scene.splash.gameObject);
Engine.RunUntil(() => scene.ui.CurrentMenu != null, 100);
Engine.RunFrames(2);
output.WriteLine("menu: " + scene.ui.CurrentMenu?.GetType().Name + " \"" + scene.ui.hud?.title.text + "\"");
foreach (LibraryItemButton book in scene.ui.CurrentMenu?.GetComponentsInChildren<LibraryItemButton>() ?? new LibraryItemButton[0])
	output.WriteLine("book: " + book.label.text);
foreach (string error in Engine.Logs.Where(l => l.StartsWith("Error") || l.StartsWith("Exception")))
	output.WriteLine(error);
Directory.Delete(content, true);
