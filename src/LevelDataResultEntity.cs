/*
 * Holds the outcome of one played level: win and seeker flags, rescued, caught and collected
 * counts with their gold, total and key counts, and the lose cause. The list and the two name
 * queues are get-only and created in the constructor, so callers fill them rather than replace
 * them.
 */
using System.Collections.Generic;

namespace HideSeek
{
    public class LevelDataResultEntity
    {
        public bool IsSeeker { get; set; }
        public bool IsWin { get; set; }
        
        public int RescuedNum { get; set; }
        public int RescuedGold { get; set; }
        
        public int CollectNum { get; set; }
        public int CaughtGold { get; set; }
        
        public int CaughtNum { get; set; }

        public int TotalNum { get; set; }
        public int Key { get; set; }
        
        public List<int> CurLevetItem { get; }

        public Queue<string> CaughtNames { get; }
        public Queue<string> UnCaughtNames { get; }
        public EnumLoseCause LoseCause { get; set; }

        public LevelDataResultEntity()
        {
            CurLevetItem = new List<int>();
            CaughtNames = new Queue<string>();
            UnCaughtNames = new Queue<string>();
        }
    }
}
