/*
 * A List<T> with a cursor: CurrentIndex clamps the stored index into 0..Count-1 on every read and
 * writes the clamped value back. MoveNext and MovePrevious step the raw index and read through
 * that clamp, so stepping past either end keeps returning the end item.
 */
using System.Collections.Generic;

namespace MysticLight_Standalone.Helper
{
    public class NavigationList<T>: List<T>
    {
        private int _currentIndex;
        public int CurrentIndex
        {
            set { _currentIndex = value; }
            get
            {
                if(_currentIndex>Count-1)
                {
                    _currentIndex = Count - 1;
                }
                if (_currentIndex < 0)
                    _currentIndex = 0;
                return _currentIndex;
            }
        }
        public T MoveNext
        {
            get
            {
                // With Count 3 and index 2, the index becomes 3, the getter clamps it back to 2,
                // and the last item is returned again. On an empty list the clamp gives 0 and the
                // indexer throws.
                _currentIndex++;
                return this[CurrentIndex];
            }
        }
        public T MovePrevious
        {
            get
            {
                _currentIndex--;
                return this[CurrentIndex];
            }
        }

        public T Current
        {
            get
            {
                return this[CurrentIndex];
            }
        }
    }
}
