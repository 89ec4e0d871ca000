using System;
using System.Collections.Generic;

namespace Ixvevio.GevServer
{
    /// <summary>
    /// Implements the classic choice type. By conversion only 1 branch can be used. Exception will be thrown on runtime when accessing the wrong choice branch.
    /// </summary>
    /// <typeparam name="_First">The choice template argument for the first branch. Must be assignable to null.</typeparam>
    /// <typeparam name="_Second">The choice template argument for the second branch. Must be value type.</typeparam>
    public struct Choice<_First, _Second> where _First : class where _Second : struct
    {
        /// <summary>
        /// The first branch value
        /// </summary>
        private _First _first;

        /// <summary>
        /// The second branch value
        /// </summary>
        private _Second? _second;

        /// <summary>
        /// Creates a new choice type with the first branch set.
        /// </summary>
        /// <param name="first">The first branch value.</param>
        public Choice(_First first)
        {
            // Each constructor clears the other branch, so at most one branch holds a value.
            _first = first;
            _second = null;
        }

        /// <summary>
        /// Creates a new choice type with the second branch set.
        /// </summary>
        /// <param name="second">The second branch value.</param>
        public Choice(_Second second)
        {
            _first = null;
            _second = second;
        }

        /// <summary>
        /// One branch of the choice.
        /// </summary>
        public _First First
        {
            get
            {
                return _first;
            }
            set
            {
                // Assigning First clears Second. Assigning null therefore leaves neither branch
                // set.
                _first = value;
                _second = null;
            }
        }

        /// <summary>
        /// The other branch of the choice.
        /// </summary>
        public _Second? Second
        {
            get
            {
                return _second;
            }
            set
            {
                // Assigning Second clears First. Assigning null leaves neither branch set.
                _first = null;
                _second = value;
            }
        }

        /// <summary>
        /// True if the first branch is used, otherwise false.
        /// </summary>
        public bool IsFirst { get { return First != null; } }

        /// <summary>
        /// Indicate the current choice value.
        /// </summary>
        public bool IsSet
        {
            get
            {
                // IsFirst being false does not mean Second is set, so both branches are checked
                // here.
                if (First == null) return Second != null;
                return true;
            }
        }

        /// <summary>
        /// Allows the convertion of an first branch typed choice into the choice type.
        /// </summary>
        /// <param name="first">Value for first branch.</param>
        /// <returns>Choice type.</returns>
        public static implicit operator Choice<_First, _Second>(_First first) { return new Choice<_First, _Second>(first); }

        /// <summary>
        /// Allows the convertion of a second branch typed choice into the choice type.
        /// </summary>
        /// <param name="second">Value for second branch.</param>
        /// <returns>Choice type.</returns>
        public static implicit operator Choice<_First, _Second>(_Second second) { return new Choice<_First, _Second>(second); }

        /// <summary>
        /// Converts a choice into branch one type.
        /// </summary>
        /// <param name="choice">The choice containing branch one.</param>
        /// <returns>Correct type for branch one.</returns>
        public static implicit operator _First(Choice<_First, _Second> choice) { return choice.First; }

        /// <summary>
        /// Converts a choice into branch second type.
        /// </summary>
        /// <param name="choice">The choice containing branch second.</param>
        /// <returns>Correct type for branch second.</returns>
        public static implicit operator _Second(Choice<_First, _Second> choice) { return choice.Second.GetValueOrDefault(); }
    }
}
