// Starts the game: builds the scene, then plays one typed command a line until input ends.
using System;

Scene scene = Scene.Build();
Console.WriteLine(Scene.Commands);
for (string line; (line = Console.ReadLine()) != null;)
    scene.Run(line);
