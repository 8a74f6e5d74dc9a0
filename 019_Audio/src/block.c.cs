/*
 * Pointer-level helpers over raw memory: byte-range rotation, reversal and copying through
 * memmove; wide-character copies; accessors that read size and capacity words at fixed byte
 * offsets; equality and dereference pairs for iterators; and begin/end wrappers over TagLib-named
 * containers. A lookup maps Vorbis vendor strings to release names. Addresses travel as 32-bit
 * integers. An iterator keeps one node address in its first four bytes, and the element is reached
 * 8 or 16 bytes past that node. Several constructors zero the words at offsets 16 and 20 before
 * passing the object on to another helper.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Rotates [_First, _Last) so that the byte at _Mid becomes first, using three in-place
    /// reversals: [_First, _Mid), then [_Mid, _Last), then the whole range. For example, ABCDE with
    /// _Mid at C becomes BA EDC, then CDEAB. The result is _First + 3, which now holds A. The
    /// iterator tag is unused.
    /// </summary>
    internal static unsafe byte* _Rotate_memmove(byte* _First, byte* _Mid, byte* _Last, std.random_access_iterator_tag __unnamed003)
    {
        byte* front = _First;
        byte* back = _Mid;
        if (_First != _Mid)
        {
            do
            {
                // Back is stepped down before each swap, so it names the last unswapped byte. The
                // loop stops when the two cursors meet on a middle byte or pass each other after
                // front++. An empty range skips the loop entirely.
                back--;
                if (front == back)
                {
                    break;
                }
                byte tmp = *front;
                *front = *back;
                *back = tmp;
                front++;
            } while (front != back);
        }
        // The second reversal covers the tail. When _Mid equals _Last it is skipped, and the first
        // and third passes cancel out, so the bytes end unchanged and the result is _First.
        front = _Mid;
        back = _Last;
        if (_Mid != _Last)
        {
            do
            {
                back--;
                if (front == back)
                {
                    break;
                }
                byte tmp = *front;
                *front = *back;
                *back = tmp;
                front++;
            } while (front != back);
        }
        front = _First;
        back = _Last;
        if (_First != _Last)
        {
            do
            {
                back--;
                if (front == back)
                {
                    break;
                }
                byte tmp = *front;
                *front = *back;
                *back = tmp;
                front++;
            } while (front != back);
        }
        // This is the new position of the byte that started at _First. When _First equals _Mid it
        // equals _Last.
        return _First + (_Last - _Mid);
    }

    /// <summary>
    /// Copies _Last - _First bytes to _Dest and returns memmove's result advanced by that count,
    /// which is one past the last byte written when memmove returns _Dest. The count is the pointer
    /// difference cast to uint, so _Last is expected at or after _First. _Al is ignored.
    /// </summary>
    internal static unsafe byte* _Copy_nonoverlapping_memmove(byte* _First, byte* _Last, byte* _Dest, std.bo* _Al)
    {
        uint i = (uint)(_Last - _First);
        return (byte*)memmove(_Dest, _First, i) + (int)i;
    }

    /// <summary>
    /// The body is the same as _Copy_nonoverlapping_memmove. Because memmove allows source and
    /// destination to overlap, the same call serves for moves.
    /// </summary>
    internal static unsafe byte* _Move_memmove(byte* _First, byte* _Last, byte* _Dest, std.bo* _Al)
    {
        uint i = (uint)(_Last - _First);
        return (byte*)memmove(_Dest, _First, i) + (int)i;
    }

    /// <summary>
    /// Reverses [_First, _Last) in place with two cursors and the same stepping as the rotation
    /// passes. A range of zero or one byte is left as it is.
    /// </summary>
    internal static unsafe void _Reverse_unchecked_memmove(byte* _First, byte* _Last)
    {
        byte* _Backout = _Last;
        byte* _Myfirst = _First;
        if (_First != _Last)
        {
            do
            {
                _Backout--;
                if (_Myfirst == _Backout)
                {
                    break;
                }
                byte _Tmp = *_Myfirst;
                *_Myfirst = *_Backout;
                *_Backout = _Tmp;
                _Myfirst++;
            } while (_Myfirst != _Backout);
        }
    }

    internal static unsafe byte* _Cpp17_copy_assign_memmove(byte* A_0)
    {
        return null;
    }

    /// <summary>
    /// This overload and the next have the same body as the other memmove copies. Their extra tag
    /// and pointer arguments do not change the result.
    /// </summary>
    internal static unsafe byte* _Copy_memmove(byte* _First, byte* _Last, byte* _Dest, std.bo* __unnamed003, byte* __unnamed004, std._Scalar_ptr_iterator_tag __unnamed005)
    {
        uint i = (uint)(_Last - _First);
        return (byte*)memmove(_Dest, _First, i) + (int)i;
    }

    internal static unsafe byte* _Copy_memmove(byte* _First, byte* _Last, byte* _Dest, std.bo* __unnamed003, std._Scalar_ptr_iterator_tag __unnamed004)
    {
        uint i = (uint)(_Last - _First);
        return (byte*)memmove(_Dest, _First, i) + (int)i;
    }

    /// <summary>
    /// Uses the parameters themselves as cursors. With one byte, _Last is decremented onto _First
    /// and the loop breaks. With two bytes, they are swapped, then _First++ reaches _Last and the
    /// loop ends.
    /// </summary>
    internal static unsafe void _Reverse_memmove(byte* _First, byte* _Last, std.bidirectional_iterator_tag __unnamed002)
    {
        if (_First != _Last)
        {
            do
            {
                _Last--;
                if (_First == _Last)
                {
                    break;
                }
                byte _Tmp = *_First;
                *_First = *_Last;
                *_Last = _Tmp;
                _First++;
            } while (_First != _Last);
        }
    }

    /// <summary>
    /// Swaps the two bytes through a temporary. If both pointers are the same, the byte stays
    /// unchanged.
    /// </summary>
    internal static unsafe void swap_memmove(byte* _Left, byte* _Right)
    {
        byte _Tmp = *_Left;
        *_Left = *_Right;
        *_Right = _Tmp;
    }

    internal static unsafe void iter_swap_memmove(byte* _Left, byte* _Right)
    {
        byte _Tmp = *_Left;
        *_Left = *_Right;
        *_Right = _Tmp;
    }

    internal static unsafe byte* addressof(byte* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Clears the words at offsets 16 and 20, the first of which size() later reads. Then calls yk
    /// and afl in that order, passing _Right, 0 and uint.MaxValue to afl.
    /// </summary>
    internal static unsafe std.aq* _Construct(std.aq* i, std.aq* _Right)
    {
        *(int*)((byte*)i + 16) = 0;
        *(int*)((byte*)i + 20) = 0;
        yk(i, false, 0u);
        afl(i, _Right, 0u, uint.MaxValue);
        return i;
    }

    internal static unsafe std.bi* _Unwrap(std.bi* i, std.bi* _It, std._Nil A_0)
    {
        return _It;
    }

    /// <summary>
    /// Returns the address of the word at offset 16, so callers can write it. size(std.aq*) reads
    /// the same word by value.
    /// </summary>
    internal static unsafe uint* _Mysize(std.bh* i)
    {
        return (uint*)((byte*)i + 16);
    }

    internal static unsafe uint size(std.aq* i)
    {
        return (uint)(*(int*)((byte*)i + 16));
    }

    internal static unsafe std.bk* _Getal(std.bk* i, std.bk* _Al)
    {
        return i;
    }

    internal static unsafe std.ff* _Construct(std.ff* i, std.ff* A_0)
    {
        return i;
    }

    internal static unsafe std.fa* _Construct(std.fa* i, std.fa* A_0)
    {
        return i;
    }

    /// <summary>
    /// _N counts chars and is doubled to get bytes, since a C# char is two bytes. For example, 5
    /// chars moves 10 bytes. Values of 2^31 or more wrap in the shift.
    /// </summary>
    internal static unsafe char* wmemmove(char* _S1, char* _S2, uint _N)
    {
        return (char*)memmove(_S1, _S2, _N << 1);
    }

    internal static unsafe void delete(void* A_0, void* A_1)
    {
    }

    /// <summary>
    /// Returns memmove's result when _Count is nonzero. A zero count skips memmove and returns
    /// _First1 directly. The byte length is _Count * 2.
    /// </summary>
    internal static unsafe char* copy(char* _First1, char* _First2, uint _Count)
    {
        char* _UFirst1;
        if (_Count == 0)
        {
            _UFirst1 = _First1;
        }
        else
        {
            _UFirst1 = (char*)memmove(_First1, _First2, _Count << 1);
        }
        return _UFirst1;
    }

    internal static unsafe void assign(char* _Left, char* _Right)
    {
        *_Left = *_Right;
    }

    internal static unsafe std._Container_base0* _Getcont(std._Iterator_base0* i)
    {
        return null;
    }

    internal static unsafe std.ik* _Get_first(std.ik* i)
    {
        return i;
    }

    internal static unsafe std.ik* _Get_first(std.ik* i, std.ik* A_0)
    {
        return i;
    }

    /// <summary>
    /// Maps a Vorbis comment-header vendor string to a release name, or returns null when nothing
    /// matches. The aoTuV check is a prefix test done first. Every other test is an exact,
    /// case-sensitive ordinal comparison, so extra spaces or a different suffix give null. A null
    /// vendor throws NullReferenceException at StartsWith.
    /// </summary>
    internal static string Resolve(string vendor)
    {
        if (vendor.StartsWith("AO; aoTuV"))
        {
            return "Vorbis aoTuV";
        }
        if (vendor == "Xiphophorus libVorbis I 20000508")
        {
            return "Vorbis 1.0 Beta 1/2";
        }
        if (vendor == "Xiphophorus libVorbis I 20001031")
        {
            return "Vorbis 1.0 Beta 3";
        }
        if (vendor == "Xiphophorus libVorbis I 20010225")
        {
            return "Vorbis 1.0 Beta 4";
        }
        if (vendor == "Xiphophorus libVorbis I 20010615")
        {
            return "Vorbis 1.0 RC1";
        }
        if (vendor == "Xiphophorus libVorbis I 20010813")
        {
            return "Vorbis 1.0 RC2";
        }
        if (vendor == "Xiphophorus libVorbis I 20011217")
        {
            return "Vorbis 1.0 RC3";
        }
        // Two different vendor strings both yield "Vorbis 1.0 RC3", so the result cannot tell them
        // apart.
        if (vendor == "Xiphophorus libVorbis I 20011231")
        {
            return "Vorbis 1.0 RC3";
        }
        if (vendor == "Xiph.Org libVorbis I 20020717")
        {
            return "Vorbis 1.0.0";
        }
        if (vendor == "Xiph.Org libVorbis I 20030909")
        {
            return "Vorbis 1.0.1";
        }
        if (vendor == "Xiph.Org libVorbis I 20040629")
        {
            return "Vorbis 1.1.0";
        }
        if (vendor == "Xiph.Org libVorbis I 20050304")
        {
            return "Vorbis 1.1.1/2";
        }
        if (vendor == "Xiph.Org libVorbis I 20070622")
        {
            return "Vorbis 1.2.0";
        }
        if (vendor == "Xiph.Org libVorbis I 20080501")
        {
            return "Vorbis 1.2.1";
        }
        if (vendor == "Xiph.Org libVorbis I 20090624")
        {
            return "Vorbis 1.2.2";
        }
        if (vendor == "Xiph.Org libVorbis I 20090709")
        {
            return "Vorbis 1.2.3";
        }
        if (vendor == "Xiph.Org libVorbis I 20100325 (Everywhere)")
        {
            return "Vorbis 1.3.1";
        }
        if (vendor == "Xiph.Org libVorbis I 20101101 (Schaufenugget)")
        {
            return "Vorbis 1.3.2";
        }
        if (vendor == "Xiph.Org libVorbis I 20120203 (Omnipresent)")
        {
            return "Vorbis 1.3.3";
        }
        if (vendor == "Xiph.Org libVorbis I 20140122 (Turpakäräjiin)")
        {
            return "Vorbis 1.3.4";
        }
        if (vendor == "Xiph.Org libVorbis I 20150105 (????)")
        {
            return "Vorbis 1.3.5";
        }
        return null;
    }

    /// <summary>
    /// Reads the node address stored in the iterator's first four bytes and returns the address 8
    /// bytes past it. That matches _Myval for the node type this iterator is built from.
    /// </summary>
    internal static unsafe TagLib.MP4.CoverArt* _Deref(std.il* i)
    {
        return (TagLib.MP4.CoverArt*)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Not_equal(std.hu* i, std.hu* _Right)
    {
        // Iterators compare equal only when they hold the same node address. Element values are
        // never compared.
        return *(int*)i != *(int*)_Right;
    }

    internal static unsafe TagLib.ASF.Attribute* _Deref(std.im* i)
    {
        return (TagLib.ASF.Attribute*)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Not_equal(std.hv* i, std.hv* _Right)
    {
        return *(int*)i != *(int*)_Right;
    }

    internal static unsafe TagLib.FLAC.Picture** _Deref(std.io* i)
    {
        return (TagLib.FLAC.Picture**)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Not_equal(std.hw* i, std.hw* _Right)
    {
        return *(int*)i != *(int*)_Right;
    }

    internal static unsafe TagLib.ID3v2.Frame** _Deref(std.ip* i)
    {
        return (TagLib.ID3v2.Frame**)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Not_equal(std.hx* i, std.hx* _Right)
    {
        return *(int*)i != *(int*)_Right;
    }

    internal static unsafe std.ir* _Deref(std.iq* i)
    {
        return (std.ir*)(*(int*)i + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Not_equal(std.hs* i, std.hs* _Right)
    {
        return *(int*)i != *(int*)_Right;
    }

    internal static unsafe TagLib.String* _Deref(std.it* i)
    {
        return (TagLib.String*)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Not_equal(std.hy* i, std.hy* _Right)
    {
        return *(int*)i != *(int*)_Right;
    }

    /// <summary>
    /// Calls aif with true. The constructors below call aif with false.
    /// </summary>
    internal static unsafe void _Destroy(std.eg* i)
    {
        aif(i, true, 0u);
    }

    /// <summary>
    /// Zeroes the size word (offset 16) and the capacity word (offset 20) before aif runs.
    /// _Assign_rv then takes over _Right's contents.
    /// </summary>
    internal static unsafe std.eg* _Construct(std.eg* i, std.eg* _Right)
    {
        *(int*)((byte*)i + 16) = 0;
        *(int*)((byte*)i + 20) = 0;
        aif(i, false, 0u);
        _Assign_rv(i, _Right);
        return i;
    }

    /// <summary>
    /// Clears the same two words as the move constructor, runs aif with false, then passes _Ptr and
    /// _Count on to aih.
    /// </summary>
    internal static unsafe std.eg* _Construct(std.eg* i, char* _Ptr, uint _Count)
    {
        *(int*)((byte*)i + 16) = 0;
        *(int*)((byte*)i + 20) = 0;
        aif(i, false, 0u);
        aih(i, _Ptr, _Count);
        return i;
    }

    /// <summary>
    /// Returns the stored address and zeroes the slot. A later _Destroy then passes 0 to brv
    /// instead of the released address.
    /// </summary>
    internal static unsafe sbyte* release(msclr.interop.details.iw* i)
    {
        int buffer = *(int*)i;
        *(int*)i = 0;
        return (sbyte*)buffer;
    }

    /// <summary>
    /// Reads the stored address without clearing it, unlike release.
    /// </summary>
    internal static unsafe sbyte* get(msclr.interop.details.iw* i)
    {
        return (sbyte*)(*(int*)i);
    }

    internal static unsafe void _Destroy(msclr.interop.details.iw* i)
    {
        brv(*(int*)i);
    }

    /// <summary>
    /// Stores the value returned by bru for _size in the first word. get, release and _Destroy all
    /// read that word.
    /// </summary>
    internal static unsafe msclr.interop.details.iw* _Construct(msclr.interop.details.iw* i, uint _size)
    {
        *(int*)i = bru(_size);
        return i;
    }

    internal static unsafe TagLib.String* forward(TagLib.String* _Val)
    {
        return _Val;
    }

    internal static unsafe std.ir* forward(std.ir* _Val)
    {
        return _Val;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Equal(std.hu* i, std.hu* _Right)
    {
        return *(int*)i == *(int*)_Right;
    }

    /// <summary>
    /// Same as the std.il dereference: the node address comes from the first word, and the value is
    /// 8 bytes in.
    /// </summary>
    internal static unsafe TagLib.MP4.CoverArt* _Deref(std.hu* i)
    {
        return (TagLib.MP4.CoverArt*)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Equal(std.hv* i, std.hv* _Right)
    {
        return *(int*)i == *(int*)_Right;
    }

    internal static unsafe TagLib.ASF.Attribute* _Deref(std.hv* i)
    {
        return (TagLib.ASF.Attribute*)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Equal(std.hw* i, std.hw* _Right)
    {
        return *(int*)i == *(int*)_Right;
    }

    internal static unsafe TagLib.FLAC.Picture** _Deref(std.hw* i)
    {
        return (TagLib.FLAC.Picture**)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Equal(std.hx* i, std.hx* _Right)
    {
        return *(int*)i == *(int*)_Right;
    }

    internal static unsafe TagLib.ID3v2.Frame** _Deref(std.hx* i)
    {
        return (TagLib.ID3v2.Frame**)(*(int*)i + 8);
    }

    internal static unsafe std.iq* _Construct(std.iq* i)
    {
        aji((std.jy*)i);
        return i;
    }

    /// <summary>
    /// The value sits 16 bytes into the node here, matching _Myval on std.ka nodes, not the 8-byte
    /// offset used by the list iterators.
    /// </summary>
    internal static unsafe std.ir* _Arrow(std.iq* i)
    {
        return (std.ir*)(*(int*)i + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Equal(std.hs* i, std.hs* _Right)
    {
        return *(int*)i == *(int*)_Right;
    }

    internal static unsafe TagLib.String* _Arrow(std.it* i)
    {
        return (TagLib.String*)(*(int*)i + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Equal(std.hy* i, std.hy* _Right)
    {
        return *(int*)i == *(int*)_Right;
    }

    internal static unsafe uint* _Mysize(std.fe* i)
    {
        return (uint*)((byte*)i + 16);
    }

    internal static unsafe std.fi* _Getal(std.fe* i)
    {
        return (std.fi*)i;
    }

    internal static unsafe std.fe* _Construct(std.fe* i, std.ff* _Al)
    {
        *(int*)((byte*)i + 16) = 0;
        *(int*)((byte*)i + 20) = 0;
        return i;
    }

    internal static unsafe std.fe* _Construct_pair(std.fe* i, std.ff* _Al)
    {
        *(int*)((byte*)i + 16) = 0;
        *(int*)((byte*)i + 20) = 0;
        return i;
    }

    internal static unsafe uint size(std.eg* i)
    {
        return (uint)(*(int*)((byte*)i + 16));
    }

    /// <summary>
    /// Moves _Right's contents into i, choosing between two storage modes by _Right's capacity word
    /// at offset 20.
    /// </summary>
    internal static unsafe void _Assign_rv(std.eg* i, std.eg* _Right)
    {
        // A capacity below 8 means the characters sit inline at the start of the object. The same
        // threshold of 8 decides the data address in _Inside and _Eos.
        if ((uint)(*(int*)((byte*)_Right + 20)) < 8u)
        {
            // Copies size + 1 chars, so the terminator is included. For example, size 3 gives
            // count 4 and memmove moves 8 bytes.
            uint count = (uint)(*(int*)((byte*)_Right + 16) + 1);
            if (count != 0u)
            {
                memmove(i, _Right, count << 1);
            }
        }
        else
        {
            // Large mode takes over the address in _Right's first word and then zeroes it there,
            // so only i still holds that address.
            if (i != null)
            {
                *(int*)i = *(int*)_Right;
            }
            *(int*)_Right = 0;
        }
        *(int*)((byte*)i + 16) = *(int*)((byte*)_Right + 16);
        *(int*)((byte*)i + 20) = *(int*)((byte*)_Right + 20);
        // After the size and capacity words are copied across, aif runs on _Right with false.
        aif(_Right, false, 0u);
    }

    internal static unsafe std.ff* _Construct(std.ff* i)
    {
        return i;
    }

    internal static unsafe TagLib.MP4.CoverArt* _Myval(std.jj* _Pnode)
    {
        return (TagLib.MP4.CoverArt*)((byte*)_Pnode + 8);
    }

    internal static unsafe TagLib.ASF.Attribute* _Myval(std.jl* _Pnode)
    {
        return (TagLib.ASF.Attribute*)((byte*)_Pnode + 8);
    }

    internal static unsafe TagLib.FLAC.Picture** _Myval(std.jn* _Pnode)
    {
        return (TagLib.FLAC.Picture**)((byte*)_Pnode + 8);
    }

    internal static unsafe TagLib.ID3v2.Frame** _Myval(std.jp* _Pnode)
    {
        return (TagLib.ID3v2.Frame**)((byte*)_Pnode + 8);
    }

    internal static unsafe std.hs* _Construct(std.hs* i)
    {
        aji((std.jy*)i);
        return i;
    }

    internal static unsafe std.ir* _Deref(std.hs* i)
    {
        return (std.ir*)(*(int*)i + 16);
    }

    internal static unsafe TagLib.String* _Deref(std.hy* i)
    {
        return (TagLib.String*)(*(int*)i + 8);
    }

    internal static unsafe std.fi* _Getal(std.fk* i)
    {
        return (std.fi*)i;
    }

    internal static unsafe void deallocate(std.fi* i, char* _Ptr, uint _Count)
    {
        wl(_Ptr, _Count, 2u);
    }

    internal static unsafe uint* _Myres(std.fe* i)
    {
        return (uint*)((byte*)i + 20);
    }

    internal static unsafe uint* _Size_ref(std.fe* i)
    {
        return (uint*)((byte*)i + 16);
    }

    internal static unsafe std.fh._Bxty* _Bx(std.fe* i)
    {
        return (std.fh._Bxty*)i;
    }

    internal static unsafe std.fh* _Get_data(std.fe* i)
    {
        return (std.fh*)i;
    }

    /// <summary>
    /// Returns true only when _Ptr is non-null and lies in [data, data + size). Here, data is the
    /// address stored in the first word when the capacity is 8 or more, and otherwise i itself.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Inside(std.eg* i, char* _Ptr)
    {
        if (_Ptr != null)
        {
            char* _Ptr_First;
            uint _Myres = (uint)(*(int*)((byte*)i + 20));
            if (8u <= _Myres)
            {
                _Ptr_First = (char*)(*(int*)i);
            }
            else
            {
                _Ptr_First = (char*)i;
            }
            if (_Ptr >= _Ptr_First)
            {
                char* _Ptr_Last;
                if (8u <= _Myres)
                {
                    _Ptr_Last = (char*)(*(int*)i);
                }
                else
                {
                    _Ptr_Last = (char*)i;
                }
                // char* arithmetic scales by 2. With size 5, a pointer 3 chars past data gives
                // true, and one exactly 5 chars past gives false.
                if (_Ptr_Last + *(int*)((byte*)i + 16) > _Ptr)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Writes _Newsize into offset 16 and then a '\0' at index _Newsize of the active buffer. The
    /// buffer therefore needs room for _Newsize + 1 chars.
    /// </summary>
    internal static unsafe void _Eos(std.eg* i, uint _Newsize)
    {
        *(int*)((byte*)i + 16) = (int)_Newsize;
        char* _Ptr;
        if (8u <= (uint)(*(int*)((byte*)i + 20)))
        {
            _Ptr = (char*)(*(int*)i);
        }
        else
        {
            _Ptr = (char*)i;
        }
        _Ptr[_Newsize] = '\0';
    }

    /// <summary>
    /// The next-node link sits at offset 0 of the node, so the node pointer itself is reinterpreted
    /// as the link slot.
    /// </summary>
    internal static unsafe std.jj** _Nextnode(std.jj* _Pnode)
    {
        return (std.jj**)_Pnode;
    }

    internal static unsafe std.jl** _Nextnode(std.jl* _Pnode)
    {
        return (std.jl**)_Pnode;
    }

    internal static unsafe std.jn** _Nextnode(std.jn* _Pnode)
    {
        return (std.jn**)_Pnode;
    }

    internal static unsafe std.jp** _Nextnode(std.jp* _Pnode)
    {
        return (std.jp**)_Pnode;
    }

    /// <summary>
    /// Within a std.ka node, _Left is at offset 0, _Parent at 4, _Right at 8, the one-byte _Isnil
    /// at 13, and the value at 16.
    /// </summary>
    internal static unsafe std.ir* _Myval(std.ka* _Pnode)
    {
        return (std.ir*)((byte*)_Pnode + 16);
    }

    internal static unsafe TagLib.String* _Myval(std.kc* _Pnode)
    {
        return (TagLib.String*)((byte*)_Pnode + 8);
    }

    internal static unsafe std.kc** _Nextnode(std.kc* _Pnode)
    {
        return (std.kc**)_Pnode;
    }

    internal static unsafe std.fh* _Get_data(std.fk* i)
    {
        return (std.fh*)i;
    }

    internal static unsafe std.fh* _Get_second(std.fe* i)
    {
        return (std.fh*)i;
    }

    internal static unsafe std.fi* _Get_first(std.fe* i)
    {
        return (std.fi*)i;
    }

    internal static unsafe uint max_size(std.eg* i)
    {
        return 2147483646u;
    }

    internal static unsafe void deallocate(std.ff* i, char* _Ptr, uint _Count)
    {
        // Passes the pointer, _Count and 2u to wl. The allocator argument i is not used.
        wl(_Ptr, _Count, 2u);
    }

    internal static unsafe std.ka** _Right(std.ka* _Pnode)
    {
        return (std.ka**)((byte*)_Pnode + 8);
    }

    internal static unsafe std.ka** _Parent(std.ka* _Pnode)
    {
        return (std.ka**)((byte*)_Pnode + 4);
    }

    internal static unsafe sbyte* _Isnil(std.ka* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 13);
    }

    internal static unsafe std.fh* _Get_second(std.fk* i)
    {
        return (std.fh*)i;
    }

    internal static unsafe std.fi* _Get_first(std.fk* i)
    {
        return (std.fi*)i;
    }

    internal static unsafe uint max_size(std.fi* i, std._Nil A_0)
    {
        return 2147483647u;
    }

    /// <summary>
    /// Forwards _Count with 2u and true to wk. The allocator argument is not used.
    /// </summary>
    internal static unsafe char* allocate(std.fi* i, uint _Count)
    {
        return (char*)wk(_Count, 2u, true);
    }

    internal static unsafe std.ka** _Left(std.ka* _Pnode)
    {
        return (std.ka**)_Pnode;
    }

    internal static unsafe uint _Traits_max_size(std.ff* _Al)
    {
        return 2147483647u;
    }

    internal static unsafe char* allocate(std.ff* i, uint _Count)
    {
        return (char*)wk(_Count, 2u, true);
    }

    internal static unsafe uint max_size(std.ff* i)
    {
        return 2147483647u;
    }

    /// <summary>
    /// Calls axf first, then takes the address stored at offset 4 of i, adds 8, and has anc write
    /// the begin iterator into l. The caller's l is returned as the result.
    /// </summary>
    internal static unsafe std.it* begin(TagLib.kj* i, std.it* l)
    {
        axf(i);
        anc((std.lj*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    /// <summary>
    /// Mirrors begin. It runs axf first and resolves the same offset-4-plus-8 address, so both
    /// iterators refer to the same inner object.
    /// </summary>
    internal static unsafe std.it* end(TagLib.kj* i, std.it* l)
    {
        axf(i);
        end((std.lj*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    /// <summary>
    /// Unlike the other wrappers, this pair adds 4, not 8, to the address read from offset 4.
    /// </summary>
    internal static unsafe std.iq* begin(TagLib.kl* i, std.iq* l)
    {
        axg(i);
        amy((std.ia*)(*(int*)((byte*)i + 4) + 4), l);
        return l;
    }

    internal static unsafe std.iq* end(TagLib.kl* i, std.iq* l)
    {
        axg(i);
        end((std.ia*)(*(int*)((byte*)i + 4) + 4), l);
        return l;
    }

    internal static unsafe std.io* begin(TagLib.kn* i, std.io* l)
    {
        axh(i);
        amq((std.lg*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    internal static unsafe std.io* end(TagLib.kn* i, std.io* l)
    {
        axh(i);
        end((std.lg*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    internal static unsafe std.ip* begin(TagLib.kp* i, std.ip* l)
    {
        axi(i);
        amv((std.li*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    internal static unsafe std.ip* end(TagLib.kp* i, std.ip* l)
    {
        axi(i);
        end((std.li*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    /// <summary>
    /// Hands the address at offset 4 plus 4, together with key, to amr and returns its result. No
    /// ax* helper is called first.
    /// </summary>
    internal static unsafe TagLib.kp* _Item(TagLib.kr* i, TagLib.ByteVector* key)
    {
        return amr(*(int*)((byte*)i + 4) + 4, key);
    }

    internal static unsafe std.im* begin(TagLib.kt* i, std.im* l)
    {
        axj(i);
        amj((std.lf*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    internal static unsafe std.im* end(TagLib.kt* i, std.im* l)
    {
        axj(i);
        end((std.lf*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    /// <summary>
    /// Calls axk before reading offset 4, then looks up key through amm at that address plus 4.
    /// </summary>
    internal static unsafe TagLib.kt* _Item(TagLib.kv* i, TagLib.String* key)
    {
        axk(i);
        return amm(*(int*)((byte*)i + 4) + 4, key);
    }

    internal static unsafe std.il* begin(TagLib.kz* i, std.il* l)
    {
        axl(i);
        amf((std.le*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    internal static unsafe std.il* end(TagLib.kz* i, std.il* l)
    {
        axl(i);
        end((std.le*)(*(int*)((byte*)i + 4) + 8), l);
        return l;
    }

    internal static unsafe std.fi* addressof(std.fi* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.eg* addressof(std.eg* _Arg)
    {
        return _Arg;
    }

    internal static unsafe TagLib.String* move(TagLib.String* _Val)
    {
        return _Val;
    }

    internal static unsafe std.ir* move(std.ir* _Val)
    {
        return _Val;
    }

    internal static unsafe std.ff* addressof(std.ff* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.fk* _Construct(std.fk* i, std._One_then_variadic_args_t __unnamed000, std.ff* _Val1)
    {
        *(int*)((byte*)i + 16) = 0;
        *(int*)((byte*)i + 20) = 0;
        return i;
    }

    internal static unsafe std.fk* _Construct_pair(std.fk* i, std._One_then_variadic_args_t __unnamed000, std.ff* _Val1)
    {
        *(int*)((byte*)i + 16) = 0;
        *(int*)((byte*)i + 20) = 0;
        return i;
    }

    internal static unsafe void destroy(std.fi* i, char** _Ptr)
    {
    }

    internal static unsafe char* forward(char* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Copies the 4-byte value from _Val into the slot at _Ptr. A null _Ptr leaves memory
    /// untouched.
    /// </summary>
    internal static unsafe void construct(std.fi* i, char** _Ptr, char** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    /// <summary>
    /// Always calls amn first. Bit 0 of A_0 then decides whether delete is called with i and 16:
    /// A_0 = 1 does both, and A_0 = 0 only runs amn. Returns i either way.
    /// </summary>
    internal static unsafe void* _Delete(TagLib.kn.ko* i, uint A_0)
    {
        amn(i);
        if ((A_0 & 1u) != 0u)
        {
            delete((void*)i, 16u);
        }
        return i;
    }

    internal static unsafe void* _Delete(TagLib.kp.kq* i, uint A_0)
    {
        ams(i);
        if ((A_0 & 1u) != 0u)
        {
            delete((void*)i, 16u);
        }
        return i;
    }

    /// <summary>
    /// The element count lives in the word at offset 4, and the head node address lives at offset
    /// 0.
    /// </summary>
    internal static unsafe uint size(std.le* i)
    {
        return (uint)(*(int*)((byte*)i + 4));
    }

    /// <summary>
    /// The end iterator holds the head node address taken from offset 0. An empty container's begin
    /// can only equal this if begin also yields the head.
    /// </summary>
    internal static unsafe std.il* end(std.le* i, std.il* l)
    {
        *(int*)l = *(int*)i;
        return l;
    }

    internal static unsafe uint size(std.lf* i)
    {
        return (uint)(*(int*)((byte*)i + 4));
    }

    internal static unsafe std.im* end(std.lf* i, std.im* l)
    {
        *(int*)l = *(int*)i;
        return l;
    }

    internal static unsafe uint size(std.lg* i)
    {
        return (uint)(*(int*)((byte*)i + 4));
    }

    internal static unsafe std.io* end(std.lg* i, std.io* l)
    {
        *(int*)l = *(int*)i;
        return l;
    }

    internal static unsafe uint size(std.li* i)
    {
        return (uint)(*(int*)((byte*)i + 4));
    }

    internal static unsafe std.ip* end(std.li* i, std.ip* l)
    {
        *(int*)l = *(int*)i;
        return l;
    }

    internal static unsafe uint size(std.ia* i)
    {
        return (uint)(*(int*)((byte*)i + 4));
    }

    internal static unsafe std.iq* end(std.ia* i, std.iq* l)
    {
        *(int*)l = *(int*)i;
        return l;
    }

    internal static unsafe uint size(std.lj* i)
    {
        return (uint)(*(int*)((byte*)i + 4));
    }

    internal static unsafe std.it* end(std.lj* i, std.it* l)
    {
        *(int*)l = *(int*)i;
        return l;
    }

    internal static unsafe std.fh* _Construct(std.fh* i)
    {
        *(int*)((byte*)i + 16) = 0;
        *(int*)((byte*)i + 20) = 0;
        return i;
    }

    internal static unsafe std.fi* _Construct(std.fi* i, std.ff* _Right)
    {
        return i;
    }

    /// <summary>
    /// Passes the node address read from the first word to wl with 1 and 12. The std.lm and std.ln
    /// forms pass 16.
    /// </summary>
    internal static unsafe void _Freenode(std.ll* i)
    {
        wl((void*)(*(int*)i), 1u, 12u);
    }

    internal static unsafe void _Freenode(std.lm* i)
    {
        wl((void*)(*(int*)i), 1u, 16u);
    }

    internal static unsafe void _Freenode(std.ln* i)
    {
        wl((void*)(*(int*)i), 1u, 16u);
    }

    internal static unsafe std.lq* _Myhead(std.lp* i)
    {
        return (std.lq*)(*(int*)i);
    }

    internal static unsafe std.ls* _Myhead(std.lr* i)
    {
        return (std.ls*)(*(int*)i);
    }

    /// <summary>
    /// Stores only the node address. _Plist is ignored, so the iterator is exactly four bytes of
    /// state.
    /// </summary>
    internal static unsafe std.il* _Construct(std.il* i, std.jj* _Pnode, std.ji* _Plist)
    {
        *(int*)i = (int)_Pnode;
        return i;
    }

    internal static unsafe uint* _Mysize(std.lt* i)
    {
        return (uint*)((byte*)i + 4);
    }

    internal static unsafe std.jj** _Myhead(std.lt* i)
    {
        return (std.jj**)i;
    }

    internal static unsafe std.ji* _Get_data(std.lt* i)
    {
        return (std.ji*)i;
    }

    internal static unsafe void _Freenode(std.lt* i)
    {
        wl((void*)(*(int*)i), 1u, 12u);
    }

    internal static unsafe std.jj** _Next(std.jj* _Pnode)
    {
        return (std.jj**)_Pnode;
    }

    internal static unsafe void _Destroy(std.le* i)
    {
        aqf(i);
    }

    internal static unsafe std.lu* end(std.le* i, std.lu* l)
    {
        *(int*)l = *(int*)i;
        return l;
    }

    /// <summary>
    /// Zeroes the head and size words, then stores the value returned by awo into the head slot.
    /// Size stays 0 until something else changes it.
    /// </summary>
    internal static unsafe std.le* _Construct(std.le* i)
    {
        *(int*)i = 0;
        *(int*)((byte*)i + 4) = 0;
        *(int*)i = awo((std.lt*)i, 0, 0);
        return i;
    }

    internal static unsafe std.im* _Construct(std.im* i, std.jl* _Pnode, std.jk* _Plist)
    {
        *(int*)i = (int)_Pnode;
        return i;
    }

    internal static unsafe uint* _Mysize(std.lv* i)
    {
        return (uint*)((byte*)i + 4);
    }

    internal static unsafe std.jl** _Myhead(std.lv* i)
    {
        return (std.jl**)i;
    }

    internal static unsafe std.jk* _Get_data(std.lv* i)
    {
        return (std.jk*)i;
    }

    internal static unsafe void _Freenode(std.lv* i)
    {
        wl((void*)(*(int*)i), 1u, 16u);
    }

    internal static unsafe std.jl** _Next(std.jl* _Pnode)
    {
        return (std.jl**)_Pnode;
    }

    internal static unsafe void _Destroy(std.lf* i)
    {
        aqk(i);
    }

    internal static unsafe std.lx* _Deref(std.lw* i)
    {
        return (std.lx*)(*(int*)i + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool _Equal(std.hq* i, std.hq* _Right)
    {
        return *(int*)i == *(int*)_Right;
    }

    internal static unsafe std.lz* _Get_data(std.ly* i)
    {
        return (std.lz*)i;
    }

    /// <summary>
    /// Uses 32 where the other _Freenode forms use 12 or 16, with the node address again read from
    /// the first word.
    /// </summary>
    internal static unsafe void _Freenode(std.ly* i)
    {
        wl((void*)(*(int*)i), 1u, 32u);
    }

    /// <summary>
    /// The key sits 16 bytes into a std.ls node. The i argument is not used.
    /// </summary>
    internal static unsafe TagLib.String* _Key(std.hz* i, std.ls* _Pnode)
    {
        return (TagLib.String*)((byte*)_Pnode + 16);
    }

    /// <summary>
    /// Writes the address returned by ayb for _Keyval into the iterator and returns the caller's
    /// buffer l.
    /// </summary>
    internal static unsafe std.lw* find(std.hz* i, std.lw* l, TagLib.String* _Keyval)
    {
        *(int*)l = ayb(i, _Keyval);
        return l;
    }

    /// <summary>
    /// Sets the iterator to the address in i's first word, the value that a missed find is compared
    /// against through _Equal.
    /// </summary>
    internal static unsafe std.lw* end(std.hz* i, std.lw* l)
    {
        *(int*)l = *(int*)i;
        return l;
    }

    /// <summary>
    /// As with the other list iterators, only the node address is kept and the list pointer is
    /// ignored.
    /// </summary>
    internal static unsafe std.io* _Construct(std.io* i, std.jn* _Pnode, std.jm* _Plist)
    {
        *(int*)i = (int)_Pnode;
        return i;
    }

    /// <summary>
    /// Same layout as the other lists: head address at offset 0, element count at offset 4.
    /// </summary>
    internal static unsafe uint* _Mysize(std.ma* i)
    {
        return (uint*)((byte*)i + 4);
    }

    internal static unsafe std.jn** _Myhead(std.ma* i)
    {
        return (std.jn**)i;
    }

    internal static unsafe std.jm* _Get_data(std.ma* i)
    {
        return (std.jm*)i;
    }
}
