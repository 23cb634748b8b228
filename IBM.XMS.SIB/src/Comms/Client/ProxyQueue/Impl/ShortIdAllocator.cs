using System;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
	/// <summary>
	/// Allocates a static id using a range of valid ids specified in the
	/// constructor of the allocator.
	/// </summary>
	internal class ShortIdAllocator
	{
		/// <summary> The null id value, i.e. no id is currently allocated. </summary>
		private const short NULL_ID = -1;

		/// <summary> The max id value that will be allocated. </summary>
		private const short MAX_SHORT_ID = 32767;

		/// <summary> Trace. </summary>
		private static readonly TraceComponent tc = Tr
				.Register( typeof( ShortIdAllocator ),
						   "XmsSibComms",
						   "IBM.XMS.NLS.CWSICMessages" );

		/// <summary> Indicates whether zero is allowed. </summary>
		private bool allowZero;

		/// <summary> The allocation map, indicates which ids are allocated. </summary>
		private byte[] allocMap;

		/// <summary> The max id to allocate.</summary>
		private short maxId = MAX_SHORT_ID;

		/// <summary> The next id to allocate. </summary>
		private short nextId = NULL_ID;

		/// <summary> The last free id. </summary>
		private short lastFreeId = NULL_ID;

		static ShortIdAllocator() {
			if ( tc.DebugEnabled ) {
				Tr.Debug( tc, "@(#)clients/dotnetclient/src/code/Sib/Comms/Impl/Client/ProxyQueue.Impl/ShortIdAllocator.cs, netClient, nn200, nn200-L140304 1.11.1.1" );
			} // End if
		} // End static constructor

		/// <summary>
		/// Constructor for the allocator. Uses MAX_SHORT_ID as the max id.
		/// </summary>
		/// <param name="allowZero"> Flag to indicate whether it is valid to
		/// allocate an id with the value 0. </param>
		public ShortIdAllocator( bool allowZero )
			: this( allowZero, MAX_SHORT_ID ) {
		} // End constructor

		/// <summary>
		/// Constructor for the allocator.
		/// </summary>
		/// <param name="allowZero"> Flag to indicate whether it is valid to
		/// allocate an id with the value 0. </param>
		/// <param name="maxValueToAllocate"> The largest vaue to allocate. </param>
		public ShortIdAllocator( bool allowZero, short maxValueToAllocate ) {

			if ( tc.EntryEnabled ) {
				Tr.Entry( tc, "<init>", "" + allowZero, "" + maxValueToAllocate );
			} // End if

			// Zero is accepted, giving a map of a single byte.
			if ( maxValueToAllocate < 0 ) {
				throw new ArgumentException();
			} // End if

			this.allowZero = allowZero;
			maxId = maxValueToAllocate;
			// Initialise the allocation map which will be used to keep track of
			// which ids are available for allocation by using one bit per id.
			allocMap = new byte[(maxId + 8)/8];
			// Bits beyond maxId in the last byte are marked as in use so they are never handed out.
			for ( int i = maxId + 1; i < allocMap.Length * 8; i++ ) {
				allocMap[i / 8] |= (byte)(1 << (i % 8));
			} // End for

			// To begin with start allocating at the start of the range.
			if ( allowZero ) {
				// Fresh ids are handed out in ascending order from the bottom of the range until
				// maxId is reached.
				nextId = 0;
			} else {
				nextId = 1;
			} // End if

			if ( tc.EntryEnabled ) {
				Tr.Exit( tc, "<init>" );
			} // End if
		} // End constructor

		/// <summary>
		/// Allocates an id from this allocator's range.
		/// </summary>
		/// <returns> The allocated id. </returns>
		/// <exception cref="IdAllocatorException"> if there are no free 
		/// ids to be allocated. </exception>
		public virtual short AllocateId() {
			lock ( this ) {

				if ( tc.EntryEnabled ) {
					Tr.Entry( tc, "allocateId" );
				} // End if

				short id = NULL_ID;

				// First check to see whether any id has been deallocated,
				// in which case use this. We do this to avoid newly
				// allocated ids causing problems with received messages
				// from the server that are destined for old sessions.
				if ( lastFreeId != NULL_ID ) {

					id = lastFreeId;
					lastFreeId = NULL_ID;

				} else if ( nextId != NULL_ID ) {
					// Check if we have freshly allocable numbers.
					id = nextId;

					// nextId becomes NULL_ID once maxId has been issued, which switches later
					// calls over to the bitmap scan.
					if ( nextId == maxId ) {
						nextId = NULL_ID;
					} else {
						nextId++;
					} // End if
				} else {
					// No free ones have been deallocated, so search for one.
					// Look through byte by byte, checking bits
					// until we find a free one. The order of the free ids
					// is not sequential, to achieve this we need to
					// bit shuffle the result a bit.
					for ( short loop = 0; loop < allocMap.Length; loop++ ) {

						// Within each byte the scan tries the highest bit first, so byte 0 yields
						// 7, then 6, and so on down to 0.
						byte covered = allocMap[loop];

						// If this byte is full up, carry on.
						if ( covered != 0xFF ) {
							// Carrying on, check for free ones in this byte.
							if ( (covered & (1 << 7)) == 0 ) {
								// Byte index 2 with bit 7 free gives (2 + 1) * 8 - 1 = 23.
								id = (short)(((loop + 1)*8) - 1);
							} else if ( (covered & (1 << 6)) == 0 ) {
								id = (short)(((loop + 1)*8) - 2);
							} else if ( (covered & (1 << 5)) == 0 ) {
								id = (short)(((loop + 1)*8) - 3);
							} else if ( (covered & (1 << 4)) == 0 ) {
								id = (short)(((loop + 1)*8) - 4);
							} else if ( (covered & (1 << 3)) == 0 ) {
								id = (short)(((loop + 1)*8) - 5);
							} else if ( (covered & (1 << 2)) == 0 ) {
								id = (short)(((loop + 1)*8) - 6);
							} else if ( (covered & (1 << 1)) == 0 ) {
								id = (short)(((loop + 1)*8) - 7);
							} else if ( (covered & (1)) == 0 ) {
								id = (short)(((loop + 1)*8) - 8);

								// Id 0 is skipped when zero is not allowed, and the scan moves on
								// to the next byte.
								if ( id == 0 && !allowZero ) {
									id = NULL_ID;
								}
							} // End if

						} else if ( id != NULL_ID ) {
							/* We've found a free id, so break. */
							break;
						} // End if
					} // End for
				} // End if

				// If the id is null that means that there are no more 
				// free ids.
				if ( id == NULL_ID ) {
					// Raised when the last-freed slot, the fresh range and the bitmap all fail to
					// supply an id.
					throw new IdAllocatorException();
				}

				/* Found the free id, so allocate it. */
				Allocate( id );

				if ( tc.EntryEnabled ) {
					Tr.Exit( tc, "allocateId", "" + nextId );
				} // End if

				return id;
			} // End sync
		} // End allocateId


		/// <summary>
		/// Releases the passed id.
		/// </summary>
		/// <param name="id"> The id to release. </param>
		public virtual void ReleaseId( short id ) {
			lock ( this ) {

				if ( tc.EntryEnabled ) {
					Tr.Entry( tc, "releaseId", "" + id );
				} // End if

				/* Do the deallocation. */
				Deallocate( id );

				// Releasing the id just below nextId moves the fresh cursor back so it is reissued
				// in sequence; e.g. nextId 5 and releasing 4 gives nextId 4.
				if ( id == nextId - 1 ) {
					/* We've just deallocated as uppermost number so
                     * release this too. */
					nextId = id;

					// Stops the same id being handed out twice, once from lastFreeId and once from
					// nextId.
					if ( nextId == lastFreeId ) {
						lastFreeId = NULL_ID;
					} // End if that's reached max from last free
				} else {
					/* Flag this id as being freed. */
					lastFreeId = id;
				} // End if

				if ( tc.EntryEnabled ) {
					Tr.Exit( tc, "releaseId" );
				} // End if
			} // End sync
		} // End releaseId


		/// <summary>
		/// Allocates the passed id.
		/// </summary>
		/// <param name="id"> The id to allocate. </param>
		/// <exception cref="IdAllocatorException"> if the id was already
		/// allocated. </exception>
		private void Allocate( short id ) {

			if ( tc.EntryEnabled ) {
				Tr.Entry( tc, "allocate", "" + id );
			} // End if

			// bitMask counts from 1, so id 13 gives bitMask 6, which is bit 5 of byte 1.
			int bitMask = (id%8) + 1;
			int position = (int)Math.Floor( (double)(id/8f) );

			byte value = allocMap[position];

			if ( bitMask == 1 ) {
				if ( (value & (1)) != 0 ) throw new IdAllocatorException();
				else value |= 1;
			} else if ( bitMask == 2 ) {
				if ( (value & (1 << 1)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 1);
			} else if ( bitMask == 3 ) {
				if ( (value & (1 << 2)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 2);
			} else if ( bitMask == 4 ) {
				if ( (value & (1 << 3)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 3);
			} else if ( bitMask == 5 ) {
				if ( (value & (1 << 4)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 4);
			} else if ( bitMask == 6 ) {
				if ( (value & (1 << 5)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 5);
			} else if ( bitMask == 7 ) {
				if ( (value & (1 << 6)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 6);
			} else if ( bitMask == 8 ) {
				if ( (value & (1 << 7)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 7);
			} // End if

			allocMap[position] = value;

			if ( tc.EntryEnabled ) {
				Tr.Exit( tc, "allocate" );
			} // End if
		} // End allocate


		/// <summary>
		/// Deallocates the passed id.
		/// </summary>
		/// <param name="id"> The id to deallocate. </param>
		/// <exception cref="IdAllocatorException"> if the id has not been
		/// allocated. </exception>
		private void Deallocate( short id ) {

			if ( tc.EntryEnabled ) {
				Tr.Entry( tc, "deallocate", "" + id );
			} // End if

			int bitMask = (id%8) + 1;
			int position = (int)Math.Floor( (double)(id/8f) );

			byte value = allocMap[position];

			// Inverting the byte lets the same test-and-set code check that the bit was set; the
			// result is inverted back when stored.
			value ^= 0xFF;

			if ( bitMask == 1 ) {
				if ( (value & (1)) != 0 ) throw new IdAllocatorException();
				else value |= 1;
			} else if ( bitMask == 2 ) {
				if ( (value & (1 << 1)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 1);
			} else if ( bitMask == 3 ) {
				if ( (value & (1 << 2)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 2);
			} else if ( bitMask == 4 ) {
				if ( (value & (1 << 3)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 3);
			} else if ( bitMask == 5 ) {
				if ( (value & (1 << 4)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 4);
			} else if ( bitMask == 6 ) {
				if ( (value & (1 << 5)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 5);
			} else if ( bitMask == 7 ) {
				if ( (value & (1 << 6)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 6);
			} else if ( bitMask == 8 ) {
				if ( (value & (1 << 7)) != 0 ) throw new IdAllocatorException();
				else value |= (1 << 7);
			} // End if

			allocMap[position] = (byte)(value ^ 0xFF);

			if ( tc.EntryEnabled ) {
				Tr.Exit( tc, "deallocate" );
			} // End if
		} // End deallocate
	}
}
