using System;
using System.Collections;

namespace IBM.XMS.Util
{
	/// <summary>
	/// Processing required to ensure that recycling of objects does not force
	/// unlimited increase in the object pool.
	/// </summary>
	public class UnboundedObjectPool : IPool
	{
		// The storage space for the objects held in the pool. Operations are done
		// on it by locking the pool.

		/// <summary>
		/// Storage space for the queue. This specific implementation uses a C# stack, which allocate 
		/// a certain amount of entries at first, and resize it automatically when bounds are exceeded.
		/// 
		/// <br></br><br></br>
		/// 
		/// Implementation notes : [from .Net documentation for the Stack class] "The capacity of 
		/// a Stack is the number of elements the Stack can hold. As elements are added to a Stack, 
		/// the capacity is automatically increased as required through reallocation."
		/// </summary>
		private Stack stack_;
		private String name_;
		private Type objType_;


		// Constructors

		/// <summary>
		/// Constructs an empty pool of some initial capacity. Permits specification of the
		/// algorithm by which the queue is threaded.
		/// </summary>
		/// <param name="initialCapacity">Initial capacity of the object pool</param>
		/// <param name="name">Name of the object pool</param>
		public UnboundedObjectPool(int initialCapacity, String name)
		{
			// Create a stack of the appropriate initial size
			if(initialCapacity > 0)
			{
				stack_ = new Stack(initialCapacity);
			}
			else
			{
				stack_ = new Stack();
			}

			// Store the pool's name
			name_ = name;
		}



		/// <summary>
		/// Constructs an empty pool of some initial capacity. Additionally, accepts some hints
		/// to the pool about what objects will be hosted in the pool. The supplied type will
		/// be used to ensure that only "acceptable" objects will be added to the pool, and
		/// may be used by the pool implementation to provide internal optimizations that improve
		/// performance.
		/// </summary>
		/// <param name="initialCapacity">Initial capacity of the pool</param>
		/// <param name="name">Name of the object pool</param>
		/// <param name="objectType">Type that will be stored in the pool</param>
		public UnboundedObjectPool(int initialCapacity, String name, Type objectType)
			: this(initialCapacity, name)
		{
			objType_ = objectType;
		}

		/// <summary>
		/// Adds an existing object to the pool.
		/// 
		/// Note : When using a Stack as the underlying implementation, we do not make the call
		/// to sync or ensure capacity, since Stack implicitly does this.
		/// </summary>
		/// <param name="obj">Object to add to pool</param>
		/// <returns>bool indicating whether the entry parameter was added. </returns>
		public bool Add(Object obj)
		{
			// obj cannot be null
			if(obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			// Ensure that types passed into pool are only of the acceptable kind
			if((objType_ != null) && (!(objType_.IsInstanceOfType(obj))))
			{
				throw new ArgumentException();
			}
		
			// lock the object pool
			lock(this)
			{		
				// Implicitly ensures capacity (will handle resizing)
				stack_.Push(obj);
			}

			// Always true, since the pool has no limit; rejections are thrown instead.
			return true;
		}

		/// <summary>
		/// Gets an object from the pool. Returns null if an item does not exist in the pool.
		/// </summary>
		/// <returns>The object from the pool.</returns>
		public Object Remove()
		{
			lock(this)
			{
				// The count check and the pop share one lock so two callers cannot both pop the
				// last object.
				if(stack_.Count > 0)
				{
					return stack_.Pop();
				}
			}

			// no object, return nothing
			return null;
		}

		public String Name
		{
			get { return name_; }
		}

		/// <summary>
		/// Returns the number of objects currently in the pool.
		/// 
		/// </summary>
		/// <returns>The number of objects in the pool.</returns>
		public int Count
		{
			get
			{
				lock(this)
				{
					return stack_.Count;
				}
			}
		}

		/// <summary>
		/// -1 indicates that pool is unbounded.
		/// </summary>
		public int MaxObjects
		{
			get { return -1; }
		}
	}
}
