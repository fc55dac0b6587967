// The start: does Everest's part (loads the mod, builds the level's entities by their ids) and runs the level.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Celeste;
using Galactica;
using Microsoft.Xna.Framework;
using Monocle;

// Runs a text script against the Galactica mod outside the game. After the module's load steps,
// each script line sets up the level (bounds, player, solids, the invincible assist, frame count),
// builds a mod entity from its map id, or schedules an action. The level is then stepped once per
// frame, with that frame's dash, grab and throw actions applied before the update; the player,
// every other entity and that frame's sounds are printed after it. The invariant culture makes
// parsing and printing use a dot whatever the machine's locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
GalacticaModule module = new GalacticaModule();
module.Load();
module.Initialize();
module.LoadContent(true);
Level level = new Level();
Player player = null;
int frames = 60;
List<string[]> script = new List<string[]>();
// Reads words i and i+1 as x and y; in "solid 0 160 320 20", At(w, 1) is (0, 160) and At(w, 3) is
// (320, 20).
Vector2 At(string[] w, int i) => new Vector2(float.Parse(w[i]), float.Parse(w[i + 1]));
foreach (string line in File.ReadAllLines(args[0])) {
    // Text after '#' is dropped; a blank line gives an empty array, whose null first word matches
    // no case.
    string[] w = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (w.FirstOrDefault()) {
        case "bounds": level.Bounds = new Rectangle(At(w, 1).ToPoint(), At(w, 3).ToPoint()); break;
        case "player": level.Add(player = new Player(At(w, 1))); break;
        case "solid": level.Add(new Solid(At(w, 1), At(w, 3).X, At(w, 3).Y)); break;
        case "invincible": SaveData.Instance.Assists.Invincible = true; break;
        case "frames": frames = int.Parse(w[1]); break;
        case "at": script.Add(w); break;
        case "entity":
            EntityData data = new EntityData { Name = w[1], Position = At(w, 2) };
            // Words after x and y are key=value pairs stored as strings; a word without '=' makes
            // value[1] throw.
            foreach (string[] value in w.Skip(4).Select(v => v.Split('='))) data.Values[value[0]] = value[1];
            if (!Level.LoadCustomEntity(data, level)) Console.WriteLine($"unknown entity {w[1]}: skipped");
            break;
    }
}

string Show(Vector2 v) => $"({v.X:0.##}, {v.Y:0.##})";
for (int frame = 1; frame <= frames; frame++) {
    // Snapshot taken before the actions, so grab and throw see the entities present at the start
    // of the frame.
    List<Entity> entities = level.Tracker.GetEntities<Entity>();
    foreach (string[] w in script.Where(w => int.Parse(w[1]) == frame && player != null)) {
        // "at 10 dash 1 -1" has five words, so the aim is (1, -1); shorter lines use zero.
        Vector2 at = w.Length > 4 ? At(w, 3) : Vector2.Zero;
        if (w[2] == "dash") (Input.DashPressed, player.StartedDashing, player.DashAttacking, Input.Aim) = (true, true, true, at);
        if (w[2] == "grab") entities.Where(player.CollideCheck).Select(e => e.Get<Holdable>()).FirstOrDefault(h => h != null)?.Pickup(player);
        if (w[2] == "throw") entities.Select(e => e.Get<Holdable>()).FirstOrDefault(h => h?.IsHeld == true)?.Release(at);
    }
    // Cleared so the line below lists only sounds from this frame's update.
    Audio.Played.Clear();
    level.Update();
    Console.WriteLine((player == null ? $"{frame}: no player" : $"{frame}: player {Show(player.Position)} speed {Show(player.Speed)}{(player.Dead ? " dead" : "")}")
        + string.Concat(level.Tracker.GetEntities<Entity>().Where(e => e != player).Select(e => $" | {e.GetType().Name} {Show(e.Position)} {e.Get<Sprite>()?.CurrentAnimationID}".TrimEnd()))
        + (Audio.Played.Count > 0 ? " | sounds: " + string.Join(", ", Audio.Played) : ""));
    (Input.DashPressed, Input.Aim) = (false, Vector2.Zero);
    // Reset after the update, so a dash lasts exactly one frame.
    if (player != null) player.StartedDashing = player.DashAttacking = false;
}
module.Unload();
