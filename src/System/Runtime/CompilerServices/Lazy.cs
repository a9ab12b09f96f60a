/*
 * Holds a factory and runs it on the first read of Value, caching the result under a lock so later
 * reads skip the factory; the file also declares the attribute type used to mark extension
 * methods.
 */
#region

using System;
using System.Runtime.CompilerServices;
using System.Threading;

#endregion

/// <summary>
///     Thread-safe lazy initialization of a value.
/// </summary>
public sealed class Lazy<T> {
    private readonly Func<T> _createValue;
    private readonly object _lock = new object();
    private bool _isValueCreated;
    private T _value;

    public Lazy(Func<T> createValue) {
        if (createValue == null)
            throw new ArgumentNullException(A.ce645c335b15ba33b58a4e03f19089d69.ce72d84ff6652332c40693c535f893782(1));
        _createValue = createValue;
    }

    public T Value {
        get {
            // Unlocked fast path; the second check inside the lock stops two threads that both saw
            // false from each running the factory.
            if (!_isValueCreated)
            {
                object obj = _lock;
                Monitor.Enter(obj);
                try {
                    if (!_isValueCreated) {
                        _value = _createValue();
                        // Set only after the factory returns, so a throwing factory leaves it
                        // false and the next read retries.
                        _isValueCreated = true;
                    }
                } finally {
                    Monitor.Exit(obj);
                }
            }
            return _value;
        }
    }

    public bool IsValueCreated {
        get {
            object lockObj = _lock;
            Monitor.Enter(lockObj);
            try {
                return _isValueCreated;
            } finally {
                Monitor.Exit(lockObj);
            }
        }
    }

    public override string ToString() {
        // Reading Value here runs the factory if it hasn't run yet.
        return Value.ToString();
    }
}

namespace System.Runtime.CompilerServices {
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ExtensionAttribute : Attribute {}
}
