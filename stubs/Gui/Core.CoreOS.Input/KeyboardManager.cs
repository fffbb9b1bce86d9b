// Stands in for the OS layer's keyboard state (Core.CoreOS.Input.KeyboardManager): the keys held down.
namespace Core.CoreOS.Input
{
    public static class KeyboardManager
    {
        private static readonly HashSet<Key> ms_down = new HashSet<Key>();

        public static bool IsKeyDown(Key _key) => ms_down.Contains(_key);

        public static void SetKeyDown(Key _key, bool _down)
        {
            if (_down)
                ms_down.Add(_key);
            else
                ms_down.Remove(_key);
        }
    }
}
