/*
 * Provides holder classes that keep at most one callback of an Action, Func or EventHandler shape
 * and let it be set or cleared with the + and - operators. Every operator forwards to the shared
 * Add and Remove in the base class, and neither changes an existing holder: Add builds a new
 * holder, and Remove returns either the same holder or null. A field of these types is therefore
 * reassigned by += and -=, and it stays null until the first non-null delegate is added. Invoke
 * runs the held delegate if there is one, and the Func variants fall back to default(R).
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Holds at most one delegate. Unlike multicast delegates, adding replaces the previous target
    /// instead of chaining it. The operators return a new instance, so += must reassign the field.
    /// </summary>
    internal class SingleCastBase<T> where T : class
    {

        /// <summary>
        /// Adding null keeps the current holder. Any other value yields a fresh holder that
        /// contains only that value, and src is discarded.
        /// </summary>
        protected static U Add<U>(U src, T value) where U : SingleCastBase<T>, new()
        {
            if (value == null)
                return src;
            // Because U has the new() constraint, this creates a holder of the caller's concrete
            // type, so operator + of SingleCastFunc<R> yields a SingleCastFunc<R>. For example, h
            // starts null; h += a gives a holder with a; h += b gives a new holder with b, and a
            // no longer runs.
            var holder = new U();
            // The private setter is reachable here because Add is declared in the same class.
            // After this point no code can change the holder, so a reference kept to an older
            // holder still invokes the older delegate.
            holder.Delegate = value;
            return holder;
        }

        /// <summary>
        /// Removal clears the holder only when the exact same delegate instance is passed. A
        /// different instance for the same method leaves the holder in place. Removing from null
        /// stays null.
        /// </summary>
        protected static U Remove<U>(U src, T value) where U : SingleCastBase<T>, new()
        {
            if (value == null)
                return src;
            // This is checked after the value test, so removing null from a null field returns
            // null through the first branch anyway.
            if (src == null)
                return null;

            // Because T is limited to class, == in this generic code compares references instead
            // of using delegate equality. A handler created again from the same method group
            // therefore does not match.
            if (src.Delegate == value) //We wish to identify the identical object, so we may not use Equals.
                return null;

            // A remove that does not match returns the holder unchanged instead of throwing, so a
            // stale -= goes unnoticed.
            return src;
        }

        /// <summary>
        /// This is null on a holder made directly with new(). Add sets it exactly once on each
        /// holder it creates.
        /// </summary>
        private T m_delegate;

        /// <summary>
        /// Subclasses only read this in Invoke. The setter stays private, so they cannot replace
        /// the delegate.
        /// </summary>
        protected T Delegate
        {
            get
            {
                return m_delegate;
            }
            private set
            {
                m_delegate = value;
            }
        }
    }

    /// <summary>
    /// Invoke does nothing when no delegate is set.
    /// </summary>
    internal class SingleCastAction : SingleCastBase<Action>
    {
        public void Invoke()
        {
            // The ?. covers only an empty holder. Calling Invoke through a field that is still
            // null throws NullReferenceException, so callers also need field?.Invoke().
            Delegate?.Invoke();
        }

        /// <summary>
        /// A static operator accepts a null src, which is how the first += on an unset field
        /// creates its holder.
        /// </summary>
        public static SingleCastAction operator +(SingleCastAction src, Action value)
        {
            return Add(src, value);
        }

        public static SingleCastAction operator -(SingleCastAction src, Action value)
        {
            return Remove(src, value);
        }
    }

    internal class SingleCastAction<T1> : SingleCastBase<Action<T1>>
    {
        public void Invoke(T1 v1)
        {
            // Arguments are passed through unchanged, and any exception from the delegate reaches
            // the caller.
            Delegate?.Invoke(v1);
        }
        public static SingleCastAction<T1> operator +(SingleCastAction<T1> src, Action<T1> value)
        {
            return Add(src, value);
        }

        public static SingleCastAction<T1> operator -(SingleCastAction<T1> src, Action<T1> value)
        {
            return Remove(src, value);
        }
    }

    internal class SingleCastAction<T1, T2> : SingleCastBase<Action<T1, T2>>
    {
        public void Invoke(T1 v1, T2 v2)
        {
            Delegate?.Invoke(v1, v2);
        }

        public static SingleCastAction<T1, T2> operator +(SingleCastAction<T1, T2> src, Action<T1, T2> value)
        {
            return Add(src, value);
        }

        public static SingleCastAction<T1, T2> operator -(SingleCastAction<T1, T2> src, Action<T1, T2> value)
        {
            return Remove(src, value);
        }
    }

    internal class SingleCastAction<T1, T2, T3> : SingleCastBase<Action<T1, T2, T3>>
    {
        public void Invoke(T1 v1, T2 v2, T3 v3)
        {
            Delegate?.Invoke(v1, v2, v3);
        }

        public static SingleCastAction<T1, T2, T3> operator +(SingleCastAction<T1, T2, T3> src, Action<T1, T2, T3> value)
        {
            return Add(src, value);
        }

        public static SingleCastAction<T1, T2, T3> operator -(SingleCastAction<T1, T2, T3> src, Action<T1, T2, T3> value)
        {
            return Remove(src, value);
        }
    }

    internal class SingleCastAction<T1, T2, T3, T4> : SingleCastBase<Action<T1, T2, T3, T4>>
    {
        public void Invoke(T1 v1, T2 v2, T3 v3, T4 v4)
        {
            Delegate?.Invoke(v1, v2, v3, v4);
        }

        public static SingleCastAction<T1, T2, T3, T4> operator +(SingleCastAction<T1, T2, T3, T4> src, Action<T1, T2, T3, T4> value)
        {
            return Add(src, value);
        }

        public static SingleCastAction<T1, T2, T3, T4> operator -(SingleCastAction<T1, T2, T3, T4> src, Action<T1, T2, T3, T4> value)
        {
            return Remove(src, value);
        }
    }


    /// <summary>
    /// With no delegate set, Invoke returns default(R), such as null or 0, instead of throwing.
    /// </summary>
    internal class SingleCastFunc<R> : SingleCastBase<Func<R>>
    {
        public R Invoke()
        {
            // Delegate is read twice here. Both reads agree because a holder's delegate cannot
            // change after Add creates it.
            if (Delegate == null)
                return default;
            return Delegate();
        }

        public static SingleCastFunc<R> operator +(SingleCastFunc<R> src, Func<R> value)
        {
            return Add(src, value);
        }

        public static SingleCastFunc<R> operator -(SingleCastFunc<R> src, Func<R> value)
        {
            return Remove(src, value);
        }
    }

    internal class SingleCastFunc<T1, R> : SingleCastBase<Func<T1, R>>
    {
        public R Invoke(T1 v1)
        {
            // With no delegate, a SingleCastFunc<int, bool> returns false and a
            // SingleCastFunc<string, string> returns null. Callers cannot tell these results apart
            // from a delegate that returns the same value.
            if (Delegate == null)
                return default;
            return Delegate(v1);
        }

        public static SingleCastFunc<T1, R> operator +(SingleCastFunc<T1, R> src, Func<T1, R> value)
        {
            return Add(src, value);
        }

        public static SingleCastFunc<T1, R> operator -(SingleCastFunc<T1, R> src, Func<T1, R> value)
        {
            return Remove(src, value);
        }
    }

    internal class SingleCastFunc<T1, T2, R> : SingleCastBase<Func<T1, T2, R>>
    {
        public R Invoke(T1 v1, T2 v2)
        {
            if (Delegate == null)
                return default;
            return Delegate(v1, v2);
        }

        public static SingleCastFunc<T1, T2, R> operator +(SingleCastFunc<T1, T2, R> src, Func<T1, T2, R> value)
        {
            return Add(src, value);
        }

        public static SingleCastFunc<T1, T2, R> operator -(SingleCastFunc<T1, T2, R> src, Func<T1, T2, R> value)
        {
            return Remove(src, value);
        }
    }

    internal class SingleCastFunc<T1, T2, T3, R> : SingleCastBase<Func<T1, T2, T3, R>>
    {
        public R Invoke(T1 v1, T2 v2, T3 v3)
        {
            if (Delegate == null)
                return default;
            return Delegate(v1, v2, v3);
        }

        public static SingleCastFunc<T1, T2, T3, R> operator +(SingleCastFunc<T1, T2, T3, R> src, Func<T1, T2, T3, R> value)
        {
            return Add(src, value);
        }

        public static SingleCastFunc<T1, T2, T3, R> operator -(SingleCastFunc<T1, T2, T3, R> src, Func<T1, T2, T3, R> value)
        {
            return Remove(src, value);
        }
    }

    internal class SingleCastFunc<T1, T2, T3, T4, R> : SingleCastBase<Func<T1, T2, T3, T4, R>>
    {
        public R Invoke(T1 v1, T2 v2, T3 v3, T4 v4)
        {
            if (Delegate == null)
                return default;
            return Delegate(v1, v2, v3, v4);
        }

        public static SingleCastFunc<T1, T2, T3, T4, R> operator +(SingleCastFunc<T1, T2, T3, T4, R> src, Func<T1, T2, T3, T4, R> value)
        {
            return Add(src, value);
        }

        public static SingleCastFunc<T1, T2, T3, T4, R> operator -(SingleCastFunc<T1, T2, T3, T4, R> src, Func<T1, T2, T3, T4, R> value)
        {
            return Remove(src, value);
        }
    }


    /// <summary>
    /// Event-handler variant. It keeps one handler only, so a second += drops the first.
    /// </summary>
    internal class SingleCastEvent : SingleCastBase<EventHandler>
    {
        public void Invoke(object sender, EventArgs args)
        {
            // The sender and args are passed on exactly as given, and nothing here supplies a
            // sender.
            Delegate?.Invoke(sender, args);
        }

        public static SingleCastEvent operator +(SingleCastEvent src, EventHandler value)
        {
            return Add(src, value);
        }

        public static SingleCastEvent operator -(SingleCastEvent src, EventHandler value)
        {
            return Remove(src, value);
        }


    }

    /// <summary>
    /// This follows the same single-handler rule as the non-generic event, with the argument type
    /// fixed by T.
    /// </summary>
    internal class SingleCastEvent<T> : SingleCastBase<EventHandler<T>> where T : EventArgs
    {
        public void Invoke(object sender, T args)
        {
            Delegate?.Invoke(sender, args);
        }

        /// <summary>
        /// Adding to a holder that already has a handler drops the old one. To keep both, combine
        /// them into one delegate before adding, because Add stores whatever single delegate it
        /// receives.
        /// </summary>
        public static SingleCastEvent<T> operator +(SingleCastEvent<T> src, EventHandler<T> value)
        {
            return Add(src, value);
        }

        /// <summary>
        /// Pass the same delegate instance that was added, such as a stored variable. A fresh
        /// lambda or method group is a new object and leaves the holder in place.
        /// </summary>
        public static SingleCastEvent<T> operator -(SingleCastEvent<T> src, EventHandler<T> value)
        {
            return Remove(src, value);
        }


    }
}
