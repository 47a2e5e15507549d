using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Alvetro.Utils
{
/// <summary>
/// Multiple Producer Single Consumer Lock-Free Queue
/// </summary>
/// <typeparam name="T">Data type to put in queue</typeparam>
public class LockFreeQueue<T>
{
    /// <summary>
    /// A node stays IsDummy=true unless GetNewNode(false) clears the flag, so pooled and newly
    /// allocated nodes both start as dummies.
    /// </summary>
    class SingleLinkNode
    {
        public SingleLinkNode Next;
        public T Item;
        public bool IsDummy = true;
    }

    // Only head.Next and tail point to actual data
    // head is never null. If head.Next = null, queue is empty
    // queue is empty <=> head.Next = null
    // Dummy nodes are used instead of data nodes for insertation
    // another thread may see an non-empty queue and read dummy
    // so do not count on queqe.Pop() always returning an actual value
    // because it might return default(T) for a new node
    SingleLinkNode _RecycleHead;
    SingleLinkNode _RecycleTail;
    SingleLinkNode _Head;
    SingleLinkNode _Tail;

    readonly bool _UseRecycle = true;

    /// <summary>
    /// Gets a node from the pool. Allocates if pool is empty. 
    /// This way less GC occurs in high traffic cases
    /// </summary>
    /// <returns>A Node with null and next fields</returns>
    SingleLinkNode GetNewNode()
    {
        return GetNewNode(asDummy: false);
    }

    /// <summary>
    /// Gets a node from the pool. Allocates if pool is empty
    /// This way less GC occurs in high traffic cases.
    /// Marks node with requested dummy flag
    /// </summary>
    /// <param name="asDummy">Value to write to node.IsDummy</param>
    /// <returns>A Node with null and next fields</returns>
    SingleLinkNode GetNewNode(bool asDummy)
    {
        SingleLinkNode node = null;

        // Recycling was requested but TryPopRecycledNode always returns false, so a new node is
        // allocated every time.
        if (_UseRecycle == false || TryPopRecycledNode(out node) == false)
        {
            //pool is empty, allocate new
            node = new SingleLinkNode();
        }

        // we should dummy true most of the time for our use
        if (asDummy == false)
        {
            // The flag is only ever cleared here, never set, so the node keeps the dummy state
            // that RecycleNode gave it.
            node.IsDummy = false;
        }

        return node;
    }
    /// <summary>
    /// Sets node to clean state and publishes node to _RecycleHead
    /// node is added to _RecycleHead to be retrieved from
    /// GetNewNode method later
    /// </summary>
    /// <param name="node">node</param>
    void RecycleNode(SingleLinkNode node)
    {
        //prepare node
        node.Next = null;
        // Clearing Item drops the reference to the popped value, so a pooled node does not keep it
        // reachable.
        node.Item = default(T);
        node.IsDummy = true;

        if (_UseRecycle == false)
        {
            return;
        }

        // add node to _RecycleHead
        SingleLinkNode oldHead = _RecycleTail;
        // This appends to the recycle list at its tail. _RecycleTail starts as the sentinel node
        // that the constructor creates.
        _RecycleTail = node;
        oldHead.Next = node;
    }

    /// <summary>
    /// Tries to get a recycled node by dequeuing _RecycleHead
    /// </summary>
    /// <param name="nodeOut">returns SingleLinkNode This should not be used directly</param>
    /// <returns>false if Recycled queue is empty</returns>
    private bool TryPopRecycledNode(out SingleLinkNode nodeOut)
    {
        bool ret = false;

        SingleLinkNode head;
        SingleLinkNode next;
        while ((next = (head = _RecycleHead).Next) != null)
        {
            // nodeOut is set to the old head once _RecycleHead moves on, and the next node
            // becomes the new sentinel.
            if (Interlocked.CompareExchange(ref _RecycleHead, next, head) == head)
            {
                nodeOut = head;
                return ret;
            }
        }

        nodeOut = null;
        return ret;
    }

    /// <summary>
    /// Constructor. Uses recycled containers by default.
    /// Sets up head and tail nodes.
    /// </summary>
    public LockFreeQueue()
        : this(recycleInternalContainers: true)
    {
    }

    /// <summary>
    /// Consturctor
    /// </summary>
    /// <param name="recycleInternalContainers">pass true to enable this</param>
    public LockFreeQueue(bool recycleInternalContainers)
    {
        //enable or disable recycling
        _UseRecycle = recycleInternalContainers;

        //create recycle pool, all new nodes are allocated here in first place
        _RecycleHead = new SingleLinkNode();
        _RecycleHead.Next = null;
        _RecycleTail = _RecycleHead;

        //create initial head (dummy) for queue itself
        _Head = GetNewNode(asDummy: true);
        // Head and tail both start on one dummy node, so head.Next == null means the queue is
        // empty.
        _Tail = _Head;
    }

    /// <summary>
    /// Enqueus the data at the end of the queue
    /// </summary>
    /// <param name="data">Actual data</param>
    public void Push(T data)
    {
        LockFreeQueue<T>.SingleLinkNode newNode = GetNewNode();

        newNode.Item = data;
        PushNode(newNode);
        // Every data node is followed by a dummy. Two pushes therefore give head-dummy, A, dummy,
        // B, dummy.
        PushDummy();
    }

    /// <summary>
    /// Adds node to queue as tail
    /// </summary>
    /// <param name="newNode">Node containing actual data</param>
    private void PushNode(SingleLinkNode newNode)
    {
        SingleLinkNode oldTail = Interlocked.Exchange(ref _Tail, newNode);
        // _Tail moves before the old tail is linked. Between these two writes a consumer can see
        // _Tail on a node that head.Next cannot reach yet.
        oldTail.Next = newNode;
    }

    /// <summary>
    /// Pushes a dummy node at the end so that queue does not become empty (head.Next becomes null).
    /// This hack is needed if there are multiple producer(push) threads
    /// </summary>
    private void PushDummy()
    {
        var node = this.GetNewNode(asDummy: true);
        PushNode(node);
    }

    /// <summary>
    /// Pops an item from queue and recycles queue node 
    /// </summary>
    /// <param name="dataOut">Popped item, if not dummy. default(T) if popped item is dummy or queue is empty. dummies can be popped</param>
    /// <returns>False if queue is empty</returns>
    public bool TryPop(out T dataOut)
    {
        bool ret = false;

        if (_Head.Next != null) //queue is not empty
        {
            SingleLinkNode oldNode = _Head;
            // Head moves forward first, so the node being recycled is the old head and no longer
            // in the chain.
            _Head = _Head.Next;
            if (oldNode.IsDummy)
            {
                // Dummy nodes are skipped by recursion. A run of n dummies nests n calls, and an
                // empty queue after them returns false.
                ret = TryPop(out dataOut); //keep popping until first non-dummy
            }
            else
            {
                //found item
                dataOut = oldNode.Item;
                ret = true;
            }

            this.RecycleNode(oldNode);//recycle popped node

            return ret;
        }
        else
        {
            // An item pushed just after the emptiness check is left for a later pop.
            dataOut = default(T); //can. a item may be pushed causing it to be not popped
            return ret;
        }
    }

    /// <summary>
    /// Similar to TryPop but does not care about data. Not recommended though
    /// </summary>
    /// <returns>default(T) if queue is empty or dummy or default(T)</returns>
    public T Pop()
    {
        T ret;
        if (TryPop(out ret) == false)
        {
            // A stored default(T) and an empty queue give the same result here; use TryPop to tell
            // them apart.
            ret = default(T); //queue is empty or head is a dummy node
        }

        return ret;
    }

}
}
