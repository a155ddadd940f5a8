using System.IO;
using UnityEngine;

namespace PlayerCode
{
    /// <summary>
    /// Holds the player, loaded from and saved to player.json in the persistent data folder.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerStorage", menuName = "ScriptableObjects/PlayerStorage")]
    public class PlayerStorage : ScriptableObject
    {
        public Player ConcretePlayer { get; private set; }

        private string SavePath => Path.Combine(Application.persistentDataPath, "player.json");

        // A new player when there is no save
        public void LoadPlayer()
        {
            ConcretePlayer = File.Exists(SavePath) ? JsonUtility.FromJson<Player>(File.ReadAllText(SavePath)) : new Player();
        }

        public void SavePlayer()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(SavePath, JsonUtility.ToJson(ConcretePlayer));
        }
    }
}
