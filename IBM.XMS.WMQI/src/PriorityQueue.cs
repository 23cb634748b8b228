using System;
using System.Collections.Generic;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// pos is kept equal to the node's index in the heap array by SetElement. ChangePriority and
    /// Remove use it as the handle position, so a node must belong to only one queue.
    /// </summary>
    class PriorityQueueNode
    {
        public Int64 priority;
        public int pos;
        public object val;

        public PriorityQueueNode(Int64 p, object obj) 
        {
            priority = p;
            val = obj;
        }
    }

    /// <summary>
    /// This is a binary min-heap in an array. The children of index i sit at 2i+1 and 2i+2, and
    /// each parent's priority is less than or equal to its children's.
    /// </summary>
    class PriorityQueue
    {
        // Constant 16

        private const int DEFAULT_START_SIZE = 16;
        
        // Length of the queue

        private int queueLen;

        // List of elements in the queue

        private PriorityQueueNode[] elements;

        /// <summary>
        /// Creates a new minimum priority queue with the default intitial
        /// capacity (16 elements).
        /// </summary>
        public PriorityQueue()
            : this(DEFAULT_START_SIZE)
        {
        }

        /// <summary>
        /// Creates a new minimum priority queue with the specified intitial
        /// capacity.
        /// </summary>
        /// <param name="startSize">
        /// the initial number of elements the queue will hold
        /// </param>
        public PriorityQueue(int startSize)
        {
            // A size of zero leaves the array null, and Put allocates DEFAULT_START_SIZE slots on
            // first use. A negative size throws.
            if (startSize != 0)
            {
                elements = new PriorityQueueNode[startSize];
            }
            else
            {
                // Use default size if size specified was zero
                elements = null;
            }
            queueLen = 0;
        }
     
        /// <summary>
        /// Returns the element with the lowest priority in the queue. The
        /// element is not removed from the queue.
        /// </summary>
        /// <value>a reference to the minimum priority queue node</value>
        public PriorityQueueNode Min
        {
            get
            {
                PriorityQueueNode n = null;

                // Unlike MinNode, this getter removes the root. It moves the last node to index 0
                // and sifts it down, so reading it twice returns two different nodes.
                if (queueLen > 0)
                {
                    n = elements[0];
                    SetElement(elements[--queueLen], 0);
                    Heapify(0);
                }
                return n;
            }
        }
                
        /// <summary>
        /// Creates a shallow copy of the queue. The elements in the queue are
        /// shared between the original and the copy.
        /// </summary>
        /// <returns>a copy of the priority queue</returns>
        public virtual object Clone()
        {
            // The new queue is sized to exactly queueLen, so the copy fits. The nodes themselves
            // are shared, so pos values stay those of the original heap.
            PriorityQueue pq = new PriorityQueue(queueLen);
            // need to copy fields here since they are private in superclass
            pq.queueLen = queueLen;
            if (queueLen > 0)
            {
                Array.Copy(elements, 0, pq.elements, 0, queueLen);
            }
            else
            {
                // use default size
                pq.elements = null;
            }
            return pq;
        }

        /// <summary>
        /// Returns the parent node offset of the given node offset.
        ///
        /// <PRE>
        ///              o b
        ///             / \
        ///            a   d
        ///           /
        ///          c
        ///
        /// Parent(b) = a.
        /// </PRE>
        /// 
        /// </summary>
        /// <param name="i">the offset of the node in the elements array</param>
        /// <returns>the offset of the 'i' node's parent in the elements array</returns>
        private int Parent(int i)
        {
            // For example, the parents of 3 and 4 are (3-1)/2 = 1 and (4-1)/2 = 1. Integer
            // division gives Parent(0) = 0, but MoveUp stops at pos 0 before calling it.
            return (i-1) / 2;
        }

        /// <summary>
        /// Returns the left child node offset of the given node offset.
        ///
        /// <PRE>
        ///              o b
        ///             / \
        ///            a   d
        ///           / \
        ///          c   f
        ///
        /// Left(a) = c.
        /// </PRE>
        /// 
        /// </summary>
        /// <param name="i">the offset of the node in the elements array</param>
        /// <returns>the offset of the 'i' node's left child in the elements array</returns>
        private int Left(int i)
        {
            return i*2 + 1;
        }

        /// <summary>
        /// Returns the the right child node offset of the given node offset.
        ///
        /// <PRE>
        ///              o b
        ///             / \
        ///            a   d
        ///           / \
        ///          c   f
        ///
        /// Right(a) = f.
        /// </PRE>
        /// 
        /// </summary>
        /// <param name="i">the offset of the node in the elements array</param>
        /// <returns>the offset of the 'i' node's right child in the elements array</returns>
        private int Right(int i)
        {
            return i*2 + 2;
        }
        
        /// <summary>
        /// Returns the true if the queue is empty. Returns false if the queue
        /// is not empty.
        /// </summary>
        /// <value>true if the queue is empty otherwise false</value>
        public bool IsEmpty 
        {
            get
            {
                return (queueLen == 0);
            }
        }

        /// <summary>
        /// Returns the number of elements in the queue.
        /// </summary>
        /// <value>the number of elements in the queue</value>
        public int Count
        {
            get
            {
                return queueLen;
            }
        }

        /// <summary>
        /// Puts a node into the queue. If the queue is full, the queue will
        /// automatically resize to double its current capacity.
        /// </summary>
        /// <param name="node">a priority queue node</param>
        public void Put(PriorityQueueNode node)
        {
            if (elements == null)
            {
                elements = new PriorityQueueNode[DEFAULT_START_SIZE];
            }
            else if (queueLen == elements.Length)
            {
                // Capacity doubles when the array is full, for example 16 to 32. The old array is
                // never reused.
                PriorityQueueNode[] newElements = new PriorityQueueNode[2*queueLen];
                Array.Copy(elements, 0, newElements, 0, queueLen);
                // assign queue to newly created array
                elements = newElements;
            }
            // put element at end of queue and move it up the heap
            int pos = queueLen++;
            SetElement(node, pos);
            MoveUp(pos);
        }

        /// <summary>
        /// Moves a node upwards in the heap until it is in its sorted
        /// position. All node's greater than the node number priority are
        /// moved down the heap until the correct position for this node is
        /// found.
        /// </summary>
        /// <param name="pos">the position of the node to be moved up</param>
        private void MoveUp(int pos)
        {
            PriorityQueueNode node = elements[pos];
            long priority = node.priority;
            // Parents are shifted down into the hole and the node is written once at the end. The
            // strict > keeps equal priorities in insertion-agnostic heap order.
            while (pos > 0 && elements[Parent(pos)].priority > priority)
            {
                SetElement(elements[Parent(pos)], pos);
                pos = Parent(pos);
            }
            SetElement(node, pos);
        }

        /// <summary>
        /// Assigns a node to a certain offset in the heap.
        /// </summary>
        /// <param name="node">a priority queue node</param>
        /// <param name="pos">the offset to assigns the node to</param>
        private void SetElement(PriorityQueueNode node, int pos)
        {
            elements[pos] = node;
            node.pos = pos;
        }

        /// <summary>
        /// Moves a node down the heap until it is in its sorted position.
        ///
        /// Smaller priority nodes are 'bubbled' up the heap while the larger
        /// priority node under 'position' is 'bubbled down'.
        /// </summary>
        /// <param name="position">the position of the node to be moved down</param>
        private void Heapify(int position)
        {
            int oldPosition = -1;
            int newPosition = position;

            // Each pass swaps the node with its smaller child. The loop ends when neither child is
            // smaller or the node is a leaf.
            while (newPosition != oldPosition)
            {
                oldPosition = newPosition;

                int leftChildNo = Left(oldPosition);
                int rightChildNo = Right(oldPosition);

                // swap element with left child if left child is smaller

                if ((leftChildNo < queueLen) &&
                    (elements[leftChildNo].priority < elements[oldPosition].priority))
                {
                    newPosition = leftChildNo;
                }
                else
                {
                    newPosition = oldPosition;
                }

                // swap element with right child if right child is smaller

                if ((rightChildNo < queueLen) &&
                    (elements[rightChildNo].priority < elements[newPosition].priority))
                {
                    newPosition = rightChildNo;
                }

                // perform the swap
                if (newPosition != oldPosition)
                {
                    PriorityQueueNode temp = elements[newPosition];
                    SetElement(elements[oldPosition], newPosition);
                    SetElement(temp, oldPosition);
                }
            }
        }

        /// <summary>
        /// Returns node with the lowest priority in the queue, or null if
        /// the queue is empty.
        /// </summary>
        public virtual PriorityQueueNode MinNode
        {
            get
            {
                PriorityQueueNode result = null;
                if (queueLen > 0)
                {
                    result = elements[0];
                }

                return result;
            }
        }

        /// <summary>
        /// Returns lowest priority in the queue.
        /// </summary>
        /// <returns>the lowest priority in the queue</returns>
        public virtual Int64 MinPriority
        {
            get
            {
                // An empty queue returns 0, which cannot be told apart from a real priority of 0.
                // Check IsEmpty first.
                Int64 result = 0;
                if (queueLen > 0)
                {
                    result = elements[0].priority;
                }
                return result;
            }
        }
             
        /// <summary>
        /// Puts a node into the queue and returns the node that was put into
        /// the queue.
        /// A handle copy is returned so that the client can use
        /// changePriority etc, which takes the node reference as an argument.
        /// </summary>
        /// <param name="priority">the priority of the new node</param>
        /// <param name="val">the object</param>
        /// <returns>the node that was put into the queue</returns>
        public virtual object Put(Int64 priority, object val)
        {
            PriorityQueueNode node = new PriorityQueueNode(priority, val);
            Put(node);
            return node;
        }

        /// <summary>
        /// Gets the element with the lowest priority from the queue or null if
        /// the queue is empty.
        /// </summary>
        /// <returns>the element with the lowest priority or null for an empty
        /// queue</returns>
        public virtual object Get()
        {
            if (queueLen == 0)
            {
                return null;
            }
            return Min.val;
        }

        /// <summary>
        /// Returns the element with the lowest priority or null for an empty
        /// queue.
        /// </summary>
        /// <returns>the element with the lowest priority or null for an empty
        /// queue</returns>
        public virtual object MinElement()
        {
            if (queueLen == 0)
            {
                return null;
            }
            return MinNode.val;
        }

        /// <summary>
        /// Changes the priority of all the elements in the queue by an offset.
        /// </summary>
        /// <param name="change">an offset</param>
        public virtual void ChangePriorityAll(Int64 change)
        {
            // The same offset is added to every node, so their relative order and the heap shape
            // are unchanged. Overflow wraps silently.
            for (int i = 0; i < queueLen; i++)
            {
                elements[i].priority += change;
            }
        }
        
        /// <summary>
        /// Changes the priority of a node and updates the queue.
        /// </summary>
        /// <param name="change">an offset to change the node's priority by</param>
        /// <param name="handle">the node who's priority will be changed</param>
        public virtual void ChangePriority(long change, object handle)
        {
            PriorityQueueNode node = (PriorityQueueNode)handle;
            int offset = node.pos;
            node.priority += change;
            // A larger priority can only move the node down the heap, and a smaller or equal one
            // can only move it up.
            if (change > 0)
            {
                Heapify(offset);
            }
            else
            {
                MoveUp(offset);
            }
        }

        /// <summary>
        /// Removes a node from the queue.
        /// </summary>
        /// <param name="node">the node to be removed</param>
        public virtual void Remove(PriorityQueueNode node)
        {
            int i = node.pos;
            // The last node fills the hole and is sifted up or down depending on how its priority
            // compares with the removed one. Removing the last node leaves it at an index past
            // queueLen. Removing from an empty queue, or a node not in this queue, corrupts the
            // heap.
            SetElement(elements[--queueLen], i);
            if (elements[i].priority > node.priority)
            {
                Heapify(i);
            }
            else
            {
                MoveUp(i);
            }
         }

        /// <summary>
        /// Creates a string representation of this priority queue. The array
        /// that stores the queue is also printed.
        /// </summary>
        /// <returns>a string representation of this priority queue</returns>
        public override String ToString()
        {
            if (queueLen == 0)
            {
                return "null";
            }
            String result = elements[0].ToString();
            for (int i = 1; i < queueLen; i++)
            {
                result += ", " + elements[i];
            }

            return result;
        }
    }
}
