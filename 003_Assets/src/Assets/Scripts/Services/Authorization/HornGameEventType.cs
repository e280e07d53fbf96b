public enum HornGameEventType { KILL = 0, RETREAT = 2 }
