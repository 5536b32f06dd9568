// The chat plug-in's part (Twitch IRC, OUTSIDE §8): `chat USER [--sub] [--vip] [--mod] [--reward GUID] [--color RRGGBB]
// MESSAGE` becomes the raw PRIVMSG line with the tags the overlay reads, handed to ObjectController.OnChatMessage.
using System;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static class Chat
    {
        public const string Channel = "hostuser";

        public static void Send(string[] args)
        {
            // Only USER is required: with no words after the flags the message is empty.
            if (args.Length == 0) throw new ArgumentException("usage: chat USER [--sub] [--vip] [--mod] [--reward GUID] [--color RRGGBB] MESSAGE");
            string user = args[0], reward = null, color = "FFFFFF";
            bool sub = false, vip = false, mod = false;
            int i = 1;
            // Flags are read only before the message: the first word not starting with "--" begins
            // it, and later "--" words stay in the text.
            for (; i < args.Length && args[i].StartsWith("--"); i++)
            {
                // Checked before the switch so that `args[++i]` never reads past the end.
                if ((args[i] == "--reward" || args[i] == "--color") && i + 1 == args.Length) throw new ArgumentException("chat flag " + args[i] + " needs a value");
                switch (args[i])
                {
                    case "--sub": sub = true; break;
                    case "--vip": vip = true; break;
                    case "--mod": mod = true; break;
                    case "--reward": reward = args[++i]; break;
                    // "#ff8800" becomes "FF8800"; RawLine adds the single '#'.
                    case "--color": color = args[++i].TrimStart('#').ToUpperInvariant(); break;
                    default: throw new ArgumentException("unknown chat flag " + args[i]);
                }
            }
            string message = string.Join(" ", args.Skip(i));
            var overlay = UnityEngine.Object.FindObjectOfType<ObjectController>() ?? throw new InvalidOperationException("no chat overlay in this scene");
            string raw = RawLine(user, message, sub, vip, mod, reward, color);
            // The plug-in raises its message event from its Update, so the line reaches the overlay within the next frame.
            EngineLoop.NextFrame(() => overlay.OnChatMessage(user, message, raw, color));
        }

        /// <summary>The line as Twitch's IRC server sends it (tags, prefix, PRIVMSG to the channel).</summary>
        public static string RawLine(string user, string message, bool sub, bool vip, bool mod, string reward, string color)
        {
            // Badges keep the order moderator, vip, subscriber; with none set the tag reads
            // "badges=".
            var badges = new[] { mod ? "moderator/1" : null, vip ? "vip/1" : null, sub ? "subscriber/0" : null }.Where(b => b != null);
            string tags = $"@badge-info=;badges={string.Join(",", badges)};color=#{color}"
                + (reward != null ? $";custom-reward-id={reward}" : "")
                + $";display-name={user};emotes=;mod={(mod ? 1 : 0)};subscriber={(sub ? 1 : 0)}"
                + (vip ? ";vip=1" : "")
                + $";user-type={(mod ? "mod" : "")}";
            return $"{tags} :{user}!{user}@{user}.tmi.twitch.tv PRIVMSG #{Channel} :{message}";
        }
    }
}
