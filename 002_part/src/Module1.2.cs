/*
 * Provides static helpers for native-layout data reached through raw pointers: identity
 * pass-throughs, unchecked pointer casts, element-count bounds and typed array allocation,
 * pointer-holding wrappers, comparisons, and memory and error helpers built on OpenCascade types.
 * Each typed allocator checks its count against the largest value whose product with the element
 * size fits in a ulong, calling efl when the count is larger. It then multiplies and sends the
 * byte size to @new when it is under 4096 bytes or to fzt otherwise; zero bytes give null. The
 * Construct and Assign wrapper methods store an argument's address in the wrapper's first 8 bytes,
 * and the matching Dereference methods read it back, so the pointee must stay alive while the
 * wrapper is in use. The memory and error helpers forward to hcz, hcy, hcw and the gp routines
 * with no extra logic.
 */
using AssimpImporter;
using opencascade;
using std;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Returns its argument unchanged, and the other PassThrough methods do the same for their
	/// types: the caller gets back exactly the pointer it passed, including null.
	/// </summary>
	internal static unsafe ae.__l2.fg* PassThroughAeFgA(ae.__l2.fg* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ac.__l2.ff* PassThroughAcFfA(ac.__l2.ff* _Val)
	{
		return _Val;
	}

	internal static unsafe ac.__l2.ff* PassThroughAcFfB(ac.__l2.ff* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ac.__l2.fe* PassThroughAcFeA(ac.__l2.fe* _Val)
	{
		return _Val;
	}

	internal static unsafe ac.__l2.fe* PassThroughAcFeB(ac.__l2.fe* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ac.__l2.fd* PassThroughAcFdA(ac.__l2.fd* _Val)
	{
		return _Val;
	}

	internal static unsafe ac.__l2.fd* PassThroughAcFdB(ac.__l2.fd* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ac.__l2.fc* PassThroughAcFcA(ac.__l2.fc* _Val)
	{
		return _Val;
	}

	internal static unsafe ac.__l2.fc* PassThroughAcFcB(ac.__l2.fc* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ad.__l2.fb* PassThroughAdFbA(ad.__l2.fb* _Val)
	{
		return _Val;
	}

	internal static unsafe ad.__l2.fb* PassThroughAdFbB(ad.__l2.fb* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ad.__l2.fa* PassThroughAdFaA(ad.__l2.fa* _Val)
	{
		return _Val;
	}

	internal static unsafe ad.__l2.fa* PassThroughAdFaB(ad.__l2.fa* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ad.__l2.ez* PassThroughAdEzA(ad.__l2.ez* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Writes the byte value 1 into the first byte of the animation data and never reads the object
	/// pointer. AnimationDataFlagIsSet reads that same byte, so the two methods form a set-and-test
	/// pair.
	/// </summary>
	internal static unsafe void MarkAnimationDataFlag(ad.__l2.ez* _Obj, aiAnimationData* _Arg1)
	{
		*(sbyte*)_Arg1 = 1;
	}

	internal static unsafe ad.__l2.ez* PassThroughAdEzB(ad.__l2.ez* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ad.__l2.ey* PassThroughAdEyA(ad.__l2.ey* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Tests only the first byte of the animation data, and only for the exact value 1. A byte
	/// holding 1 yields true, while 0 or 2 yield false. The result is marshalled as a one-byte
	/// value.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AnimationDataFlagIsSet(ad.__l2.ey* _Obj, aiAnimationData* _Arg1)
	{
		return ((byte)((*(byte*)_Arg1 == 1) ? 1 : 0)) != 0;
	}

	internal static unsafe ad.__l2.ey* PassThroughAdEyB(ad.__l2.ey* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Swaps in the new pointer and returns the old one, reading both slots as 64-bit integers. If
	/// *_Val holds A and *_New_val holds B, afterwards *_Val holds B, A is returned, and *_New_val
	/// still holds B. The read and the write are ordinary memory accesses, not an interlocked
	/// exchange.
	/// </summary>
	internal static unsafe ii* ExchangeInt64(ii** _Val, void** _New_val)
	{
		long result = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (ii*)result;
	}

	internal static unsafe ch* PassThroughStdCh(ch* _Arg)
	{
		return _Arg;
	}

	internal static unsafe iq* PassThroughStdIq(iq* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Has an empty body, so the byte pointer it receives is neither freed nor cleared.
	/// </summary>
	internal static unsafe void ReleaseBytePointer(sbyte** _Obj)
	{
	}

	internal static long MaxInt64()
	{
		return long.MaxValue;
	}

	internal static unsafe void ResetOk(ok* _This)
	{
	}

	/// <summary>
	/// Reinterprets the pointer as another type without changing the address, and checks nothing
	/// about the object behind it. Every CastTo method in this class works the same way.
	/// </summary>
	internal static unsafe mr* CastToMrFromJj(jj* _This)
	{
		return (mr*)_This;
	}

	/// <summary>
	/// Does nothing with either element: the allocator and both element pointers are ignored. The
	/// bone-data and node-transform variants further down behave the same way.
	/// </summary>
	internal static unsafe void NoOpCompareBreakInfo(fn* _Allocator, aiAnimationBreakInfo* _Val, aiAnimationBreakInfo* _Other)
	{
	}

	/// <summary>
	/// Returns the largest element count whose size at 40 bytes per element still fits in a ulong:
	/// 461168601842738790 * 40 is 18446744073709551600, just under ulong.MaxValue.
	/// AllocateBreakInfos and ByteSizeOf40 test against the same bound.
	/// </summary>
	internal static unsafe ulong MaxCountFn(fn* _Allocator)
	{
		return 461168601842738790uL;
	}

	internal static unsafe ge* CastToGeFromJk(jk* _This)
	{
		return (ge*)_This;
	}

	/// <summary>
	/// Bound for 64-byte elements: 288230376151711743 * 64 is 18446744073709551552, the highest
	/// multiple of 64 that fits in a ulong.
	/// </summary>
	internal static unsafe ulong MaxCountFm(fm* _Allocator)
	{
		return 288230376151711743uL;
	}

	internal static unsafe ki* CastToKiFromGh(gh* _This)
	{
		return (ki*)_This;
	}

	/// <summary>
	/// Bound for 88-byte elements, the same value that AllocateIk and ByteSizeOf88 check against.
	/// </summary>
	internal static unsafe ulong MaxCountGh(gh* _Allocator)
	{
		return 209622091746699450uL;
	}

	internal static unsafe io* CastToIo(gj* _This)
	{
		return (io*)_This;
	}

	internal static unsafe kk* CastToKkFromGj(gj* _This)
	{
		return (kk*)_This;
	}

	/// <summary>
	/// Bound for 56-byte elements, matching the checks in AllocateIm and ByteSizeOf56.
	/// </summary>
	internal static unsafe ulong MaxCountGj(gj* _Allocator)
	{
		return 329406144173384850uL;
	}

	internal static unsafe kk* CastToKkFromGr(gr* _This)
	{
		return (kk*)_This;
	}

	/// <summary>
	/// Bound for 96-byte elements, matching the checks in AllocateIp and ByteSizeOf96.
	/// </summary>
	internal static unsafe ulong MaxCountGr(gr* _Allocator)
	{
		return 192153584101141162uL;
	}

	/// <summary>
	/// Strict less-than on the pointed-to doubles; _This is unused. If either value is NaN the
	/// comparison is false, so NaN is never ordered before anything.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsLessDouble(kk* _This, double* _Left, double* _Right)
	{
		return ((byte)((*_Left < *_Right) ? 1 : 0)) != 0;
	}

	internal static unsafe kq* CastToKqFromGv(gv* _This)
	{
		return (kq*)_This;
	}

	/// <summary>
	/// Bound for 72-byte elements. The Gy, En, Jr, Ju and Mz allocators return this same value.
	/// </summary>
	internal static unsafe ulong MaxCountGv(gv* _Allocator)
	{
		return 256204778801521550uL;
	}

	internal static unsafe mw* CastToMwFromJt(jt* _This)
	{
		return (mw*)_This;
	}

	internal static unsafe void NoOpCompareBoneData(eq* _Allocator, aiBoneData* _Val, aiBoneData* _Other)
	{
	}

	/// <summary>
	/// Bound for 152-byte elements, matching the check in AllocateBoneData and ByteSizeOf152.
	/// </summary>
	internal static unsafe ulong MaxCountEq(eq* _Allocator)
	{
		return 121360158379668102uL;
	}

	internal static unsafe kq* CastToKqFromGy(gy* _This)
	{
		return (kq*)_This;
	}

	internal static unsafe ulong MaxCountGy(gy* _Allocator)
	{
		return 256204778801521550uL;
	}

	internal static unsafe kq* CastToKqFromFt(ft* _This)
	{
		return (kq*)_This;
	}

	internal static unsafe ulong MaxCountFt(ft* _Allocator)
	{
		return 288230376151711743uL;
	}

	internal static unsafe dt* PassThroughStdDt(dt* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Leaves the equality decision entirely to ftw and never consults _This.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool EqualsStdDt(kq* _This, dt* _Left, dt* _Right)
	{
		return ftw(_Left, _Right);
	}

	internal static unsafe mz* CastToMzFromJy(jy* _This)
	{
		return (mz*)_This;
	}

	internal static unsafe void NoOpCompareNodeTransform(en* _Allocator, NodeTransform* _Val, NodeTransform* _Other)
	{
	}

	internal static unsafe ulong MaxCountEn(en* _Allocator)
	{
		return 256204778801521550uL;
	}

	/// <summary>
	/// Returns ulong.MaxValue for the allocator used by AllocateBytes, where each element is one
	/// byte and no overflow bound is applied.
	/// </summary>
	internal static unsafe ulong MaxUlong(je* _Allocator)
	{
		return ulong.MaxValue;
	}

	/// <summary>
	/// Strict less-than on ints. Equal values give false, so two equal keys are never reported as
	/// less than each other.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsLessInt(ki* _This, int* _Left, int* _Right)
	{
		return ((byte)((*_Left < *_Right) ? 1 : 0)) != 0;
	}

	/// <summary>
	/// Copies nothing from _Right; the left operand is returned as it is. This is the whole effect
	/// of this operator and of the other Assign operators for the ae, ac and ad types down to
	/// AssignAdEy.
	/// </summary>
	[SpecialName]
	internal static unsafe ae.__l2.fj* AssignAeFj(ae.__l2.fj* _Result, ae.__l2.fj* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ae.__l2.fi* AssignAeFi(ae.__l2.fi* _Result, ae.__l2.fi* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ae.__l2.fh* AssignAeFh(ae.__l2.fh* _Result, ae.__l2.fh* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ae.__l2.fg* AssignAeFg(ae.__l2.fg* _Result, ae.__l2.fg* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ac.__l2.ff* AssignAcFf(ac.__l2.ff* _Result, ac.__l2.ff* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ac.__l2.fe* AssignAcFe(ac.__l2.fe* _Result, ac.__l2.fe* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ac.__l2.fd* AssignAcFd(ac.__l2.fd* _Result, ac.__l2.fd* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ac.__l2.fc* AssignAcFc(ac.__l2.fc* _Result, ac.__l2.fc* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ad.__l2.fb* AssignAdFb(ad.__l2.fb* _Result, ad.__l2.fb* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ad.__l2.fa* AssignAdFa(ad.__l2.fa* _Result, ad.__l2.fa* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ad.__l2.ez* AssignAdEz(ad.__l2.ez* _Result, ad.__l2.ez* _Right)
	{
		return _Result;
	}

	[SpecialName]
	internal static unsafe ad.__l2.ey* AssignAdEy(ad.__l2.ey* _Result, ad.__l2.ey* _Right)
	{
		return _Result;
	}

	internal static unsafe ii** PassThroughStdIiPtrPtr(ii** _Val)
	{
		return _Val;
	}

	internal static unsafe aiAnimationBreakInfo* PassThroughBreakInfoA(aiAnimationBreakInfo* _Arg)
	{
		return _Arg;
	}

	internal static unsafe bt* PassThroughBt(bt* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Passes the block to ely and ignores the allocator argument, so which allocator produced the
	/// block plays no part in the release.
	/// </summary>
	internal static unsafe void ReleaseBt(ge* _Allocator, bt* _Ptr)
	{
		ely(_Ptr);
	}

	/// <summary>
	/// Stores the address of the double, not its value, in the first 8 bytes of the wrapper and
	/// returns the wrapper. DereferenceLw reads that address back, so the double must outlive the
	/// wrapper.
	/// </summary>
	internal static unsafe lw* ConstructDoubleFromPtr(lw* _This, _Exact_args_t _Tag, double* _This_arg)
	{
		*(long*)_This = (long)_This_arg;
		return _This;
	}

	internal static unsafe im** PassThroughImPtrPtrA(im** _Val)
	{
		return _Val;
	}

	internal static unsafe im** PassThroughImPtrPtrB(im** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Uses the same address-storing scheme for an int; DereferenceLy is its reader.
	/// </summary>
	internal static unsafe ly* ConstructIntA(ly* _This, _Exact_args_t _Tag, int* _This_arg)
	{
		*(long*)_This = (long)_This_arg;
		return _This;
	}

	internal static unsafe ik** PassThroughIkPtrPtrA(ik** _Val)
	{
		return _Val;
	}

	internal static unsafe ik** PassThroughIkPtrPtrB(ik** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same scheme for a second wrapper type; DereferenceMa reads the stored int address back.
	/// </summary>
	internal static unsafe ma* ConstructIntB(ma* _This, _Exact_args_t _Tag, int* _This_arg)
	{
		*(long*)_This = (long)_This_arg;
		return _This;
	}

	internal static unsafe ip** PassThroughIpPtrPtrA(ip** _Val)
	{
		return _Val;
	}

	internal static unsafe ip** PassThroughIpPtrPtrB(ip** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same scheme for a dt pointer; DereferenceMe returns the stored address.
	/// </summary>
	internal static unsafe me* ConstructStdDt(me* _This, _Exact_args_t _Tag, dt* _This_arg)
	{
		*(long*)_This = (long)_This_arg;
		return _This;
	}

	internal static unsafe ir** PassThroughIrPtrPtrA(ir** _Val)
	{
		return _Val;
	}

	internal static unsafe ir** PassThroughIrPtrPtrB(ir** _Arg)
	{
		return _Arg;
	}

	internal static unsafe aiBoneData* PassThroughBoneDataA(aiBoneData* _Val)
	{
		return _Val;
	}

	internal static unsafe aiBoneData* PassThroughBoneDataB(aiBoneData* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Loads the pointer stored in the slot as a 64-bit value. The slot itself must be readable; a
	/// null stored value comes back as null.
	/// </summary>
	internal static unsafe aiBoneData* DereferenceBoneData(aiBoneData** _Val)
	{
		return (aiBoneData*)(*(long*)_Val);
	}

	internal static unsafe iu** PassThroughIuPtrPtrA(iu** _Val)
	{
		return _Val;
	}

	internal static unsafe iu** PassThroughIuPtrPtrB(iu** _Arg)
	{
		return _Arg;
	}

	internal static unsafe NodeTransform* PassThroughNodeTransformA(NodeTransform* _Val)
	{
		return _Val;
	}

	internal static unsafe NodeTransform* PassThroughNodeTransformB(NodeTransform* _Arg)
	{
		return _Arg;
	}

	internal static unsafe NodeTransform* DereferenceNodeTransform(NodeTransform** _Val)
	{
		return (NodeTransform*)(*(long*)_Val);
	}

	internal static unsafe ae.__l2.fj* PassThroughAeFjAlt(ae.__l2.fj* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ae.__l2.fi* PassThroughAeFiAlt(ae.__l2.fi* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ae.__l2.fh* PassThroughAeFhAlt(ae.__l2.fh* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ae.__l2.fg* PassThroughAeFgAlt(ae.__l2.fg* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ac.__l2.ff* PassThroughAcFfAlt(ac.__l2.ff* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ac.__l2.fe* PassThroughAcFeAlt(ac.__l2.fe* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ac.__l2.fd* PassThroughAcFdAlt(ac.__l2.fd* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ac.__l2.fc* PassThroughAcFcAlt(ac.__l2.fc* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ad.__l2.fb* PassThroughAdFbAlt(ad.__l2.fb* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ad.__l2.fa* PassThroughAdFaAlt(ad.__l2.fa* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ad.__l2.ez* PassThroughAdEzAlt(ad.__l2.ez* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ad.__l2.ey* PassThroughAdEyAlt(ad.__l2.ey* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copies the stored pointer from _Ptr into _Obj as a raw 64-bit value. _Ptr keeps its value,
	/// so both slots then refer to the same block, and this code transfers no ownership or count.
	/// The five Copy methods below work the same way.
	/// </summary>
	internal static unsafe void CopyIkPtr(ik** _Obj, ik** _Ptr)
	{
		*(long*)_Obj = *(long*)_Ptr;
	}

	internal static unsafe void CopyImPtr(im** _Obj, im** _Ptr)
	{
		*(long*)_Obj = *(long*)_Ptr;
	}

	internal static unsafe void CopyIpPtr(ip** _Obj, ip** _Ptr)
	{
		*(long*)_Obj = *(long*)_Ptr;
	}

	internal static unsafe void CopyIrPtr(ir** _Obj, ir** _Ptr)
	{
		*(long*)_Obj = *(long*)_Ptr;
	}

	internal static unsafe void CopyIuPtr(iu** _Obj, iu** _Ptr)
	{
		*(long*)_Obj = *(long*)_Ptr;
	}

	internal static unsafe void CopyIiPtr(ii** _Obj, ii** _Ptr)
	{
		*(long*)_Obj = *(long*)_Ptr;
	}

	/// <summary>
	/// Reads the count as a 64-bit integer and reinterprets it as unsigned, which leaves the bits
	/// unchanged. AllocateBt then applies the bound check and size routing.
	/// </summary>
	internal static unsafe bt* AllocateBtFromCount(ge* _Al, ulong* _Count)
	{
		return AllocateBt(_Al, (ulong)(*(long*)_Count));
	}

	internal static unsafe io* PassThroughIo(io* _Val)
	{
		return _Val;
	}

	internal static unsafe void* AllocateRaw(ulong _Bytes)
	{
		return (_Bytes != 0L) ? ((_Bytes < 4096) ? @new(_Bytes) : fzt(_Bytes)) : null;
	}

	internal static unsafe void NoOpPl(pl* _This)
	{
	}

	internal static unsafe void NoOpPk(pk* _This)
	{
	}

	internal static unsafe ulong MaxCountMr(mr* _Allocator)
	{
		return 461168601842738790uL;
	}

	internal static unsafe mr* CastToMrFromFn(fn* _This)
	{
		return (mr*)_This;
	}

	internal static unsafe aiAnimationBreakInfo* AllocateBreakInfos(mr* _Allocator, ulong _Count)
	{
		if (_Count > 461168601842738790)
		{
			efl();
		}
		ulong num = _Count * 40;
		return (aiAnimationBreakInfo*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe ulong MaxCountGe(ge* _Allocator)
	{
		return 288230376151711743uL;
	}

	internal static unsafe ge* CastToGeFromFm(fm* _This)
	{
		return (ge*)_This;
	}

	internal static unsafe ki* CastToKiFromMs(ms* _This)
	{
		return (ki*)_This;
	}

	internal static unsafe ulong MaxCountJl(jl* _Allocator)
	{
		return 209622091746699450uL;
	}

	internal static unsafe ik* AllocateIk(jl* _Allocator, ulong _Count)
	{
		if (_Count > 209622091746699450)
		{
			efl();
		}
		ulong num = _Count * 88;
		return (ik*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe jl* PassThroughJl(jl* _Arg)
	{
		return _Arg;
	}

	internal static unsafe jl* CastToJlFromGh(gh* _This)
	{
		return (jl*)_This;
	}

	internal static unsafe kk* CastToKqFromMt(mt* _This)
	{
		return (kk*)_This;
	}

	internal static unsafe ulong MaxCountJm(jm* _Allocator)
	{
		return 329406144173384850uL;
	}

	internal static unsafe im* AllocateIm(jm* _Allocator, ulong _Count)
	{
		if (_Count > 329406144173384850)
		{
			efl();
		}
		ulong num = _Count * 56;
		return (im*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe jm* PassThroughJm(jm* _Arg)
	{
		return _Arg;
	}

	internal static unsafe jm* CastToJmFromGj(gj* _This)
	{
		return (jm*)_This;
	}

	internal static unsafe kk* CastToKkFromMu(mu* _This)
	{
		return (kk*)_This;
	}

	internal static unsafe ulong MaxCountJp(jp* _Allocator)
	{
		return 192153584101141162uL;
	}

	internal static unsafe ip* AllocateIp(jp* _Allocator, ulong _Count)
	{
		if (_Count > 192153584101141162)
		{
			efl();
		}
		ulong num = _Count * 96;
		return (ip*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe jp* PassThroughJp(jp* _Arg)
	{
		return _Arg;
	}

	internal static unsafe jp* CastToJpFromGr(gr* _This)
	{
		return (jp*)_This;
	}

	internal static unsafe kq* CastToKqFromMv(mv* _This)
	{
		return (kq*)_This;
	}

	internal static unsafe ulong MaxCountJr(jr* _Allocator)
	{
		return 256204778801521550uL;
	}

	internal static unsafe ir* AllocateIr(jr* _Allocator, ulong _Count)
	{
		if (_Count > 256204778801521550)
		{
			efl();
		}
		ulong num = _Count * 72;
		return (ir*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe jr* PassThroughJr(jr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe jr* CastToJrFromGv(gv* _This)
	{
		return (jr*)_This;
	}

	internal static unsafe ulong MaxCountMw(mw* _Allocator)
	{
		return 121360158379668102uL;
	}

	internal static unsafe mw* CastToMwFromEq(eq* _This)
	{
		return (mw*)_This;
	}

	internal static unsafe aiBoneData* AllocateBoneData(mw* _Allocator, ulong _Count)
	{
		if (_Count > 121360158379668102)
		{
			efl();
		}
		ulong num = _Count * 152;
		return (aiBoneData*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe kq* CastToKqFromMx(mx* _This)
	{
		return (kq*)_This;
	}

	internal static unsafe ulong MaxCountJu(ju* _Allocator)
	{
		return 256204778801521550uL;
	}

	/// <summary>
	/// Uses the same 72-byte size, bound and split as AllocateIr.
	/// </summary>
	internal static unsafe iu* AllocateIu(ju* _Allocator, ulong _Count)
	{
		if (_Count > 256204778801521550)
		{
			efl();
		}
		ulong num = _Count * 72;
		return (iu*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe ju* PassThroughJu(ju* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ju* CastToJuFromGy(gy* _This)
	{
		return (ju*)_This;
	}

	internal static unsafe kq* CastToKqFromMy(my* _This)
	{
		return (kq*)_This;
	}

	internal static unsafe ulong MaxCountJv(jv* _Allocator)
	{
		return 288230376151711743uL;
	}

	internal static unsafe ii* AllocateIi(jv* _Allocator, ulong _Count)
	{
		if (_Count > 288230376151711743)
		{
			efl();
		}
		ulong num = _Count * 64;
		return (ii*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe jv* PassThroughJv(jv* _Arg)
	{
		return _Arg;
	}

	internal static unsafe jv* CastToJvFromFt(ft* _This)
	{
		return (jv*)_This;
	}

	internal static unsafe ulong MaxCountMz(mz* _Allocator)
	{
		return 256204778801521550uL;
	}

	internal static unsafe mz* CastToMzFromEn(en* _This)
	{
		return (mz*)_This;
	}

	/// <summary>
	/// Uses the same 72-byte size, bound and 56/57-element split as AllocateIr.
	/// </summary>
	internal static unsafe NodeTransform* AllocateNodeTransform(mz* _Allocator, ulong _Count)
	{
		if (_Count > 256204778801521550)
		{
			efl();
		}
		ulong num = _Count * 72;
		return (NodeTransform*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	/// <summary>
	/// Treats the count directly as the byte size, with no upper-bound check; a count of zero still
	/// returns null.
	/// </summary>
	internal static unsafe sbyte* AllocateBytes(je* _Allocator, ulong _Count)
	{
		return (sbyte*)((_Count != 0L) ? ((_Count < 4096) ? @new(_Count) : fzt(_Count)) : null);
	}

	internal static unsafe aiAnimationBreakInfo* PassThroughBreakInfoB(aiAnimationBreakInfo* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the object untouched; no field is written.
	/// </summary>
	internal static unsafe dv* ConstructDv(dv* _This, _Exact_args_t _Tag)
	{
		return _This;
	}

	/// <summary>
	/// Stores the double's address in the wrapper, as ConstructDoubleFromPtr does but without the
	/// tag argument.
	/// </summary>
	internal static unsafe pp* AssignDoubleToPp(pp* _This, double* _Val)
	{
		*(long*)_This = (long)_Val;
		return _This;
	}

	/// <summary>
	/// Reads back the address written by ConstructDoubleFromPtr or AssignDoubleToPp; the double
	/// itself is not copied.
	/// </summary>
	internal static unsafe double* DereferenceLw(lw* _Tuple)
	{
		return (double*)(*(long*)_Tuple);
	}

	internal static unsafe pq* AssignIntToPq(pq* _This, int* _Val)
	{
		*(long*)_This = (long)_Val;
		return _This;
	}

	internal static unsafe int* DereferenceLy(ly* _Tuple)
	{
		return (int*)(*(long*)_Tuple);
	}

	internal static unsafe pr* AssignIntToPr(pr* _This, int* _Val)
	{
		*(long*)_This = (long)_Val;
		return _This;
	}

	internal static unsafe int* DereferenceMa(ma* _Tuple)
	{
		return (int*)(*(long*)_Tuple);
	}

	internal static unsafe ps* AssignStdDtToPs(ps* _This, dt* _Val)
	{
		*(long*)_This = (long)_Val;
		return _This;
	}

	internal static unsafe dt* DereferenceMe(me* _Tuple)
	{
		return (dt*)(*(long*)_Tuple);
	}

	internal static unsafe aiBoneData** PassThroughBoneDataPtrPtr(aiBoneData** _Arg)
	{
		return _Arg;
	}

	internal static unsafe aiBoneData* PassThroughBoneDataC(aiBoneData* _Arg)
	{
		return _Arg;
	}

	internal static unsafe NodeTransform** PassThroughNodeTransformPtrPtr(NodeTransform** _Arg)
	{
		return _Arg;
	}

	internal static unsafe NodeTransform* PassThroughNodeTransformC(NodeTransform* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ii** PassThroughIiPtrPtr(ii** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the byte size for a count of 40-byte elements after the same bound check as
	/// AllocateBreakInfos; for example, 10 elements give 400. Unlike the allocators, it neither
	/// allocates nor routes by size.
	/// </summary>
	internal static ulong ByteSizeOf40(ulong _Count)
	{
		if (_Count > 461168601842738790)
		{
			efl();
		}
		return _Count * 40;
	}

	/// <summary>
	/// 88 bytes per element, so 3 elements give 264.
	/// </summary>
	internal static ulong ByteSizeOf88(ulong _Count)
	{
		if (_Count > 209622091746699450)
		{
			efl();
		}
		return _Count * 88;
	}

	/// <summary>
	/// 56 bytes per element, so 3 elements give 168.
	/// </summary>
	internal static ulong ByteSizeOf56(ulong _Count)
	{
		if (_Count > 329406144173384850)
		{
			efl();
		}
		return _Count * 56;
	}

	/// <summary>
	/// 96 bytes per element, so 3 elements give 288.
	/// </summary>
	internal static ulong ByteSizeOf96(ulong _Count)
	{
		if (_Count > 192153584101141162)
		{
			efl();
		}
		return _Count * 96;
	}

	/// <summary>
	/// 72 bytes per element, so 3 elements give 216.
	/// </summary>
	internal static ulong ByteSizeOf72(ulong _Count)
	{
		if (_Count > 256204778801521550)
		{
			efl();
		}
		return _Count * 72;
	}

	/// <summary>
	/// 152 bytes per element, so 3 elements give 456.
	/// </summary>
	internal static ulong ByteSizeOf152(ulong _Count)
	{
		if (_Count > 121360158379668102)
		{
			efl();
		}
		return _Count * 152;
	}

	/// <summary>
	/// 64 bytes per element, so 3 elements give 192.
	/// </summary>
	internal static ulong ByteSizeOf64(ulong _Count)
	{
		if (_Count > 288230376151711743)
		{
			efl();
		}
		return _Count * 64;
	}

	/// <summary>
	/// Returns the count as it is, with no bound check and no scaling.
	/// </summary>
	internal static ulong PassThroughSize(ulong _Count)
	{
		return _Count;
	}

	internal static unsafe mr* CastToMrFromJjAlt(jj* _This)
	{
		return (mr*)_This;
	}

	internal static unsafe ge* CastToGeFromJkAlt(jk* _This)
	{
		return (ge*)_This;
	}

	internal static unsafe bt* AllocateBt(ge* _Allocator, ulong _Count)
	{
		if (_Count > 288230376151711743)
		{
			efl();
		}
		ulong num = _Count * 64;
		return (bt*)((num != 0L) ? ((num < 4096) ? @new(num) : fzt(num)) : null);
	}

	internal static unsafe jl* CastToJlFromNn(nn* _This)
	{
		return (jl*)_This;
	}

	internal static unsafe jm* CastToJmFromNo(no* _This)
	{
		return (jm*)_This;
	}

	internal static unsafe jp* CastToJpFromNp(np* _This)
	{
		return (jp*)_This;
	}

	internal static unsafe jr* CastToJrFromNq(nq* _This)
	{
		return (jr*)_This;
	}

	internal static unsafe mw* CastToMwFromJt2(jt* _This)
	{
		return (mw*)_This;
	}

	internal static unsafe ju* CastToJuFromNs(ns* _This)
	{
		return (ju*)_This;
	}

	internal static unsafe jv* CastToJvFromNt(nt* _This)
	{
		return (jv*)_This;
	}

	internal static unsafe mz* CastToMzFromJy2(jy* _This)
	{
		return (mz*)_This;
	}

	internal static unsafe lw* PassThroughLw(lw* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ly* PassThroughLy(ly* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ma* PassThroughMa(ma* _Arg)
	{
		return _Arg;
	}

	internal static unsafe me* PassThroughMe(me* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Placement delete has an empty body and frees nothing, matching PlacementNew, which obtains
	/// no memory.
	/// </summary>
	internal static unsafe void delete(void* _Pt, void* _Place, d.__clr_placement_new_t _Tag)
	{
	}

	/// <summary>
	/// Placement form of allocation: no memory is obtained, _Size is ignored, and the caller's
	/// address is returned unchanged.
	/// </summary>
	internal static unsafe void* PlacementNew(ulong _Size, void* _Where, d.__clr_placement_new_t _Tag)
	{
		return _Where;
	}

	/// <summary>
	/// Returns the smallest positive normalized double, the same value as DBL_MIN in C's float.h.
	/// </summary>
	internal static double RealSmall()
	{
		return 2.2250738585072014E-308;
	}

	/// <summary>
	/// Returns Val1 when Val1 &lt;= Val2 and Val2 otherwise, so both Min(2, 5) and Min(5, 2) give
	/// 2. If either value is NaN the test fails and Val2 is returned.
	/// </summary>
	internal static double Min(double Val1, double Val2)
	{
		return (!(Val1 <= Val2)) ? Val2 : Val1;
	}

	/// <summary>
	/// Forwards the size to hcz. The ReleaseMemory methods in this class all forward the address to
	/// hcy.
	/// </summary>
	internal static unsafe void* AllocateMemory(ulong theSize)
	{
		return hcz(theSize);
	}

	internal static unsafe void ReleaseMemory(void* theAddress)
	{
		hcy(theAddress);
	}

	internal static unsafe void ReleaseMemoryAlt(void* theAddress)
	{
		hcy(theAddress);
	}

	/// <summary>
	/// Both this method and DomainErrorFrom return the result of gpd; the From variant ignores the
	/// error it receives. The same pattern repeats for NoSuchObject with gpe, ProgramError with
	/// gpf, RangeError with gpg, OutOfRange with gph and TypeMismatch with gpi.
	/// </summary>
	internal static unsafe SizedBlock8_081* DomainErrorDefault()
	{
		return gpd();
	}

	internal static unsafe SizedBlock8_081* DomainErrorFrom(Standard_DomainError* f)
	{
		return gpd();
	}

	/// <summary>
	/// Views the error as its Standard_Failure base and passes it to hcw. Every Throw method in
	/// this class does the same with its own error type.
	/// </summary>
	internal static unsafe void ThrowDomainError(Standard_DomainError* _This)
	{
		hcw((Standard_Failure*)_This);
	}

	internal static unsafe SizedBlock8_081* NoSuchObjectDefault()
	{
		return gpe();
	}

	internal static unsafe SizedBlock8_081* NoSuchObjectFrom(Standard_NoSuchObject* f)
	{
		return gpe();
	}

	internal static unsafe void ThrowNoSuchObject(Standard_NoSuchObject* _This)
	{
		hcw((Standard_Failure*)_This);
	}

	internal static unsafe void ReleaseMemoryB(void* theAddress)
	{
		hcy(theAddress);
	}

	internal static unsafe void ReleaseMemoryC(void* theAddress)
	{
		hcy(theAddress);
	}

	internal static unsafe SizedBlock8_081* ProgramErrorDefault()
	{
		return gpf();
	}

	internal static unsafe SizedBlock8_081* ProgramErrorFrom(Standard_ProgramError* f)
	{
		return gpf();
	}

	internal static unsafe void ThrowProgramError(Standard_ProgramError* _This)
	{
		hcw((Standard_Failure*)_This);
	}

	internal static unsafe SizedBlock8_081* RangeErrorDefault()
	{
		return gpg();
	}

	internal static unsafe SizedBlock8_081* RangeErrorFrom(Standard_RangeError* f)
	{
		return gpg();
	}

	internal static unsafe void ThrowRangeError(Standard_RangeError* _This)
	{
		hcw((Standard_Failure*)_This);
	}

	internal static unsafe SizedBlock8_081* OutOfRangeDefault()
	{
		return gph();
	}

	internal static unsafe SizedBlock8_081* OutOfRangeFrom(Standard_OutOfRange* f)
	{
		return gph();
	}

	internal static unsafe void ThrowOutOfRange(Standard_OutOfRange* _This)
	{
		hcw((Standard_Failure*)_This);
	}

	internal static unsafe void ReleaseMemoryD(void* theAddress)
	{
		hcy(theAddress);
	}

	internal static unsafe void ReleaseMemoryE(void* theAddress)
	{
		hcy(theAddress);
	}

	internal static unsafe SizedBlock8_081* TypeMismatchDefault()
	{
		return gpi();
	}

	internal static unsafe SizedBlock8_081* TypeMismatchFrom(Standard_TypeMismatch* f)
	{
		return gpi();
	}

	internal static unsafe void ThrowTypeMismatch(Standard_TypeMismatch* _This)
	{
		hcw((Standard_Failure*)_This);
	}

	/// <summary>
	/// Reads the pointer stored in the first 8 bytes of the node and returns it as another node
	/// pointer; a null stored there yields null.
	/// </summary>
	internal static unsafe NCollection_SeqNode* DereferenceSeqNode(NCollection_SeqNode* _This)
	{
		return (NCollection_SeqNode*)(*(long*)_This);
	}

	internal static unsafe void ReleaseMemoryF(void* theAddress)
	{
		hcy(theAddress);
	}

	internal static unsafe void ReleaseMemoryG(void* theAddress)
	{
		hcy(theAddress);
	}

	/// <summary>
	/// Copies the node pointer held by Other into _This as a raw 64-bit value, so both lists then
	/// share that node. When the pointer is non-null, hbi is called on it, viewed as a TopTools map
	/// node; a null pointer skips that call. _This is returned so assignments can be chained.
	/// </summary>
	[SpecialName]
	internal static unsafe TopLoc_SListOfItemLocation* AssignSListItemLocation(TopLoc_SListOfItemLocation* _This, TopLoc_SListOfItemLocation* Other)
	{
		TopLoc_DataMapNodeOfItemLocation* ptr = (TopLoc_DataMapNodeOfItemLocation*)(*(long*)Other);
		*(long*)_This = (long)ptr;
		if (ptr != null)
		{
			hbi((TopTools_DataMapNodeOfItemLocationLocation*)ptr);
		}
		return _This;
	}
}
