/*
 * Holds a player's id and, when known, the id of the map they last played.
 */
namespace com.game
{
    public class Player
    {
        public Player(int id, int? lastPlayMapID)
        {
            ID = id;
            LastPlayMapID = lastPlayMapID;
        }

        public int ID;
        public int? LastPlayMapID;
    }
}
