/*
 * Small unsafe helpers that link managed code to native memory and to Assimp calls. They cover
 * pointer-sized iterator and handle operations, element addressing by fixed strides, ownership of
 * strings and buffers, and thin wrappers over native float math. Most iterator-like types here are
 * one 8-byte word holding a node or element address, so the copy, compare and init helpers read or
 * write just that word, and the value accessors add a fixed byte offset to reach the payload.
 * Teardown goes from a Destroy*Holder, which recasts the holder, to a Reset* helper or a
 * lookup-style native routine; the Reset* helpers pass the same address to a native routine in two
 * type views. ResolveTexturePath and GetBitmapInfoLogged are managed: one finds a texture file
 * relative to the model file, the other reports each distinct texture message once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Assimp;

internal partial class Module1
{
	/// <summary>
	/// Returns the caller-supplied address unchanged and ignores _Size, so no memory is allocated
	/// here; the caller must already hold a block large enough for whatever is built at _Where.
	/// </summary>
	internal static unsafe void* PlacementNew(ulong _Size, void* _Where)
	{
		return _Where;
	}

	internal static float NaNSingle()
	{
		// The value comes from reinterpreting a fixed 32-bit integer as float bits, so the result
		// is exactly that bit pattern rather than the outcome of any arithmetic.
		return BitConverter.Int32BitsToSingle(2143289344);
	}

	internal static unsafe void DestroyExceptionPtr(std.exception_ptr* self)
	{
		// Passes the exception_ptr storage to __ExceptionPtrDestroy as an untyped pointer; the
		// storage itself is not released by this call.
		Module1.__ExceptionPtrDestroy((void*)self);
	}

	internal static unsafe void* AllocateBytes(ulong _Bytes)
	{
		// The byte count goes straight to @new with no zero or overflow check.
		return Module1.@new(_Bytes);
	}

	/// <summary>
	/// These container and iterator hooks have empty bodies, so no link between containers,
	/// allocators and iterators is recorded; consistent with that, GetIteratorContainer returns
	/// null for every iterator.
	/// </summary>
	internal static unsafe void InitContainerBase(std._Container_base0* self)
	{
	}

	internal static unsafe void ConnectContainers(std._Container_base0* self, std._Container_base0* other)
	{
	}

	internal static unsafe void ConnectAllocator(std._Container_base0* self, std._Fake_allocator* allocator)
	{
	}

	internal static unsafe void ConnectIterator(std._Iterator_base0* self, void* container)
	{
	}

	internal static unsafe std._Container_base0* GetIteratorContainer(std._Iterator_base0* self)
	{
		return null;
	}

	/// <summary>
	/// This iterator is a single 8-byte word, so copying that word is the whole assignment; self is
	/// returned so calls can be chained.
	/// </summary>
	internal static unsafe std._Iterator_base12* CopyIterator(std._Iterator_base12* self, std._Iterator_base12* _Right)
	{
		*(long*)self = *(long*)_Right;
		return self;
	}

	/// <summary>
	/// Leaves the proxy untouched whatever allocator and container are passed, matching the empty
	/// ResetFakeProxyPtr below.
	/// </summary>
	internal static unsafe std._Fake_proxy_ptr_impl* InitFakeProxyPtr(std._Fake_proxy_ptr_impl* self, std._Fake_allocator* allocator, std._Container_base0* container)
	{
		return self;
	}

	internal static unsafe void ResetFakeProxyPtr(std._Fake_proxy_ptr_impl* self)
	{
	}

	[SpecialName]
	internal static unsafe std.dv* AssignValue(std.dv* self, std.dv* other)
	{
		return self;
	}

	internal static float ArcCosine(float _Xx)
	{
		return Module1.acosf(_Xx);
	}

	internal static float Sine(float _Xx)
	{
		return Module1.sinf(_Xx);
	}

	internal static float SquareRoot(float _Xx)
	{
		return Module1.sqrtf(_Xx);
	}

	/// <summary>
	/// Returns the number of UTF-16 units needed to hold _count bytes of _str after conversion,
	/// including room for a terminator.
	/// </summary>
	internal static unsafe ulong GetWideCharCount(sbyte* _str, ulong _count)
	{
		// The count is later cast to int for MultiByteToWideChar, so larger values would wrap; for
		// example, 0x80000000 would become negative.
		bool flag = _count > 0x7FFFFFFFUL;
		if (flag)
		{
			throw new global::System.ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
		}
		// With a null output buffer and size 0, MultiByteToWideChar only reports how many units
		// the conversion needs and writes nothing.
		ulong num = (ulong)Module1.MultiByteToWideChar(3U, 0U, _str, (int)_count, null, 0);
		// A zero result counts as failure only for non-empty input; converting 0 bytes
		// legitimately needs 0 units, so _count 0 returns 1.
		bool flag2 = num == 0UL && _count > 0UL;
		if (flag2)
		{
			throw new global::System.ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
		}
		// Adds one unit for the terminating null; for example, 5 bytes that convert to 5 units
		// give 6.
		return num + 1UL;
	}

	internal static unsafe aiScene* ImportFile(global::Assimp.Importer* self, std.dt* pFile, uint pFlags)
	{
		// The path string object becomes a char pointer through exm, the same call GetCString
		// uses, and the pointer goes to ehm together with pFlags; the scene pointer returned is
		// whatever ehm returns.
		sbyte* ptr = Module1.exm((std.jd*)pFile);
		return Module1.ehm(self, ptr, pFlags);
	}

	internal static unsafe aiReturn GetMaterialTexture(aiMaterial* self, aiTextureType type, uint index, aiString* path, aiTextureMapping* mapping, uint* uvindex, float* blend, aiTextureOp* op, aiTextureMapMode* mapmode)
	{
		// Passes null for aiGetMaterialTexture's last out-parameter, the texture flags, so those
		// flags cannot be read through this wrapper; every other out pointer is forwarded as
		// given.
		return Module1.aiGetMaterialTexture(self, type, index, path, mapping, uvindex, blend, op, mapmode, null);
	}

	internal static unsafe uint GetMaterialTextureCount(aiMaterial* self, aiTextureType type)
	{
		return Module1.aiGetMaterialTextureCount(self, type);
	}

	/// <summary>
	/// These overloads choose the metadata tag purely from the pointer's static type; the value is
	/// never read, so a null argument gives the same tag.
	/// </summary>
	internal static unsafe aiMetadataType GetAiType(aiString* value)
	{
		return aiMetadataType.AI_AISTRING;
	}

	internal static unsafe aiMetadataType GetAiType(bu* value)
	{
		return aiMetadataType.AI_AIVECTOR3D;
	}

	internal static unsafe aiMetadataType GetAiType(aiMetadata* value)
	{
		return aiMetadataType.AI_AIMETADATA;
	}

	/// <summary>
	/// Runs eif on the metadata first, then frees the block only if asked, and returns the original
	/// address in both cases.
	/// </summary>
	internal static unsafe void* DestroyMetadata(aiMetadata* self, uint flags)
	{
		Module1.eif(self);
		// Bit 0 of flags decides about freeing: flags 1 runs eif and deletes the 24-byte block,
		// while flags 0 runs eif only and leaves the memory to its owner.
		bool flag = (flags & 1U) > 0U;
		if (flag)
		{
			Module1.delete((void*)self, 24UL);
		}
		// The returned pointer equals self even after the delete above, so after a call with bit 0
		// set it must not be dereferenced.
		return (void*)self;
	}

	internal static unsafe void DestroyEoHolder(std.eo* self)
	{
		// Each Destroy*Holder reinterprets the holder as the container type that its helper
		// expects and forwards to that helper; the holder's own storage is not freed here.
		Module1.ResetFt((std.ft*)self);
	}

	internal static unsafe void DestroyEpHolder(std.ep* self)
	{
		Module1.ResetGy((std.gy*)self);
	}

	internal static unsafe AssimpImporter.ab.__l2.bw* InitFromPointer(AssimpImporter.ab.__l2.bw* self, std.et* pointer)
	{
		*(long*)self = (long)pointer;
		return self;
	}

	internal static unsafe void DestroyEwHolder(std.ew* self)
	{
		Module1.evj((std.gl*)self);
	}

	internal static unsafe void DestroyEvHolder(std.ev* self)
	{
		Module1.evo((std.gm*)self);
	}

	internal static unsafe void DestroyEuHolder(std.eu* self)
	{
		Module1.evt((std.gn*)self);
	}

	internal static unsafe void DestroyEtHolder(std.et* self)
	{
		Module1.evy((std.go*)self);
	}

	[SpecialName]
	internal static unsafe AssimpImporter.ab.__l2.bw* CopyAssign(AssimpImporter.ab.__l2.bw* self, AssimpImporter.ab.__l2.bw* other)
	{
		*(long*)self = *(long*)other;
		return self;
	}

	internal static unsafe bool IsFlagSet(AssimpImporter.ad.__l2.ey* self, AssimpImporter.aiAnimationData* data)
	{
		// Reads only the first byte of data and tests it for equality with 1, so a byte holding 2
		// reads as not set; self plays no part in the answer.
		return *(byte*)data == 1;
	}

	internal static unsafe void SetFlag(AssimpImporter.ad.__l2.ez* self, AssimpImporter.aiAnimationData* data)
	{
		*(sbyte*)data = 1;
	}

	internal static unsafe void DestroyFlHolder(std.fl* self)
	{
		Module1.ResetGj((std.gj*)self);
	}

	internal static unsafe void DestroyEsHolder(std.es* self)
	{
		Module1.ResetGr((std.gr*)self);
	}

	/// <summary>
	/// Builds a path for a texture referenced by a model. A missing folder part, or a computed file
	/// that does not exist, falls back to the model file's own folder.
	/// </summary>
	internal static string ResolveTexturePath(string textureFileNameStr, string fileName)
	{
		string result;
		string directoryName = Path.GetDirectoryName(textureFileNameStr);
		// The folder and the bare file name are split first so the file name can be joined again
		// under a different folder.
		textureFileNameStr = Path.GetFileName(textureFileNameStr);
		bool flag = string.IsNullOrWhiteSpace(directoryName);
		if (flag)
		{
			// With no folder part, the texture is assumed to sit next to the model: "a.png" with
			// model C:\models\m.obj gives C:\models\a.png, and this branch does not check that the
			// file exists.
			result = Path.Combine(Path.GetDirectoryName(fileName), textureFileNameStr);
		}
		else
		{
			bool flag2 = !Path.IsPathRooted(directoryName);
			if (flag2)
			{
				// A relative folder is resolved under the model's folder: "tex/a.png" with the
				// same model gives C:\models\tex\a.png.
				result = Path.Combine(Path.GetDirectoryName(fileName), directoryName, textureFileNameStr);
			}
			else
			{
				result = Path.Combine(directoryName, textureFileNameStr);
			}
			// If the computed file is missing, the result falls back to the model's folder plus
			// the bare name, so a missing D:\old\a.png becomes C:\models\a.png; the fallback path
			// is not checked for existence.
			bool flag3 = File.Exists(result);
			if (!flag3)
			{
				result = Path.Combine(Path.GetDirectoryName(fileName), textureFileNameStr);
			}
		}
		return result;
	}

	internal static unsafe AssimpImporter.GetBitmapInfo GetBitmapInfoLogged(aiScene* pScene, aiMaterial* pMaterial, string fileName, aiTextureType type, Dictionary<string, string> messagesGiven, ref string information)
	{
		// ekb produces the texture info. messagesGiven works as a set keyed by message text, so
		// the same message coming from many materials is appended to information once.
		AssimpImporter.GetBitmapInfo bitmapInformation = Module1.ekb(pScene, pMaterial, fileName, type);
		bool flag = !messagesGiven.ContainsKey(bitmapInformation.Information);
		if (flag)
		{
			// Messages are concatenated with no separator added between them.
			information = information + bitmapInformation.Information;
			string information2 = bitmapInformation.Information;
			// Key and value are the same string; only the key matters to the ContainsKey test
			// above.
			messagesGiven.Add(information2, information2);
		}
		return bitmapInformation;
	}

	internal static unsafe AssimpImporter.aiAnimationBreakInfo* DestroyBreakInfo(AssimpImporter.aiAnimationBreakInfo* self)
	{
		// Runs eqk on the break info viewed as a std.dt, which requires that object to sit at
		// offset 0 of the struct; the struct's memory is not freed, and self is returned.
		Module1.eqk((std.dt*)self);
		return self;
	}

	internal static unsafe void DestroyErHolder(std.er* self)
	{
		Module1.ResetGv((std.gv*)self);
	}

	internal static unsafe void DestroyFkHolder(std.fk* self)
	{
		Module1.ResetGh((std.gh*)self);
	}

	internal static unsafe void SwapUInts(uint* _Left, uint* _Right)
	{
		// A plain exchange through a temporary; swapping a location with itself leaves it
		// unchanged, and the pointer swaps below work the same way.
		uint num = *_Left;
		*_Left = *_Right;
		*_Right = num;
	}

	internal static unsafe void SwapStringPointers(aiString** _Left, aiString** _Right)
	{
		aiString* ptr = *_Left;
		*_Left = *_Right;
		*_Right = ptr;
	}

	internal static unsafe void SwapMetadataEntryPointers(aiMetadataEntry** _Left, aiMetadataEntry** _Right)
	{
		aiMetadataEntry* ptr = *_Left;
		*_Left = *_Right;
		*_Right = ptr;
	}

	internal static unsafe std.ch* InitFromIterator(std.ch* self, std.bz* _It)
	{
		*(long*)self = *(long*)_It;
		return self;
	}

	internal static unsafe std.ch* AssignFromIterator(std.ch* self, std.bz* _It)
	{
		*(long*)self = *(long*)_It;
		return self;
	}

	internal static unsafe bool IsNotEqualBx(std.bx* _Left, std.bx* _Right)
	{
		// Iterators compare equal only when their stored words are identical; the containers they
		// came from are not compared.
		return *(long*)_Left != *(long*)_Right;
	}

	internal static unsafe bool IsEqualBx(std.bx* _Left, std.bx* _Right)
	{
		return *(long*)_Left == *(long*)_Right;
	}

	internal static unsafe float* MinFloatPointer(float* _Left, float* _Right)
	{
		float* result;
		// Only a strictly smaller right value wins, so ties return _Left. Any comparison with NaN
		// is false, so (NaN, 1) returns the NaN on the left.
		bool flag = (double)(*_Right) < (double)(*_Left);
		if (flag)
		{
			result = _Right;
		}
		else
		{
			result = _Left;
		}
		return result;
	}

	internal static unsafe bool IsNotEqualString(std.dt* _Left, sbyte* _Right)
	{
		// Exactly the negation of fiv, which IsEqualString also calls, so these two always
		// disagree for the same arguments.
		return !Module1.fiv(_Left, _Right);
	}

	internal static unsafe bool IsNotEqualGb(std.gb* self, std.gb* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe std.gb* IncrementIterator(std.gb* self)
	{
		*(long*)self = *(long*)self + 40L;
		return self;
	}

	internal static unsafe AssimpImporter.aiAnimationBreakInfo* GetIteratorValue(std.gb* self)
	{
		// The stored word is the element address itself, so no offset is added here, unlike the
		// node-based accessors further down.
		return (AssimpImporter.aiAnimationBreakInfo*)(*(long*)self);
	}

	internal static unsafe std.gc* CopyIteratorState(std.fn* self, std.gc* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void InsertValue(std.fn* self, AssimpImporter.aiAnimationBreakInfo* _Val)
	{
		Module1.eso(self, _Val);
	}

	internal static unsafe void ClearContainer(std.fn* self)
	{
		Module1.eut(self);
	}

	internal static unsafe sbyte** GetBufferPointer(std.gd* self)
	{
		// The first word of the buffer object is the start address of its array of C-string
		// pointers.
		return (sbyte**)(*(long*)self);
	}

	internal static unsafe bt* GetElementAt(std.fm* self, ulong _Pos)
	{
		// Elements lie 64 bytes apart from the base address kept in the first word, so _Pos 3
		// gives base+192. There is no bounds check, so _Pos must be below the element count;
		// GetElementAtIndex computes the same address.
		return (bt*)((long)(_Pos * 64UL) + *(long*)self);
	}

	internal static unsafe bt* GetElementAtIndex(std.fm* self, ulong _Pos)
	{
		return (bt*)((long)(_Pos * 64UL) + *(long*)self);
	}

	internal static unsafe void ReleaseBuffer(std.fm* self)
	{
		Module1.euu(self);
	}

	internal static unsafe std.ge* GetSelf(std.ge* self)
	{
		return self;
	}

	internal static unsafe std.ga* GetGfFieldPointer(std.gf* self)
	{
		// The handle's word is a node address and the payload starts 28 bytes into that node, so a
		// node at address N yields N+28.
		return (std.ga*)(*(long*)self + 28L);
	}

	internal static unsafe bool IsNotEqualGg(std.gg* self, std.gg* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe std.gg* NormalizeGg(std.gg* self)
	{
		// Changes the iterator in place through euv and returns the same pointer, so the call can
		// be chained.
		Module1.euv((std.kh*)self);
		return self;
	}

	internal static unsafe std.ga* GetGgPointer(std.gg* self)
	{
		return (std.ga*)(*(long*)self + 28L);
	}

	internal static unsafe std.gf* FindByKey(std.gh* self, std.gf* result, int* _Keyval)
	{
		*(long*)result = (long)Module1.ess(self, _Keyval);
		return result;
	}

	internal static unsafe std.gg* CopyGhToGg(std.gh* self, std.gg* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe std.gf* CopyGhToGf(std.gh* self, std.gf* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void ResetGh(std.gh* self)
	{
		// est receives the same address twice, once as each type view of the container.
		Module1.est((std.il*)self, (std.jl*)self);
	}

	internal static unsafe bool IsNotEqualGi(std.gi* self, std.gi* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe std.gi* NormalizeGi(std.gi* self)
	{
		Module1.evc((std.kj*)self);
		return self;
	}

	internal static unsafe std.fy* GetGiPointer(std.gi* self)
	{
		// The payload offset here is 32, compared with 28 for the gf and gg accessors; each node
		// type has its own offset, so these accessors are not interchangeable.
		return (std.fy*)(*(long*)self + 32L);
	}

	internal static unsafe std.gk* CopyGjToGk(std.gj* self, std.gk* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void ResetGj(std.gj* self)
	{
		Module1.esu((std.io*)self, (std.jm*)self);
	}

	internal static unsafe void DestroyGl(std.gl* self)
	{
		Module1.evj(self);
	}

	internal static unsafe void DestroyGm(std.gm* self)
	{
		Module1.evo(self);
	}

	internal static unsafe void DestroyGn(std.gn* self)
	{
		Module1.evt(self);
	}

	internal static unsafe void DestroyGo(std.go* self)
	{
		Module1.evy(self);
	}

	internal static unsafe std.bz* NormalizeBz(std.bz* self)
	{
		// Moves the iterator in place with ewg; NormalizeBzValue works on the same bz type but
		// calls frm instead.
		Module1.ewg((std.ci*)self);
		return self;
	}

	internal static unsafe std.fw* GetBzPointer(std.bz* self)
	{
		return (std.fw*)(*(long*)self + 32L);
	}

	internal static unsafe bool IsNotEqualGq(std.gq* self, std.gq* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe bool IsEqualGq(std.gq* self, std.gq* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe std.gq* NormalizeGq(std.gq* self)
	{
		Module1.ewg((std.ci*)self);
		return self;
	}

	internal static unsafe std.fw* GetGqPointer(std.gq* self)
	{
		return (std.fw*)(*(long*)self + 32L);
	}

	internal static unsafe std.bz* FindByDoubleKey(std.gr* self, std.bz* result, double* _Keyval)
	{
		*(long*)result = (long)Module1.etg(self, _Keyval);
		return result;
	}

	internal static unsafe std.bz* CopyGrToBz(std.gr* self, std.bz* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void ResetGr(std.gr* self)
	{
		Module1.eth((std.iq*)self, (std.jp*)self);
	}

	internal static unsafe std.gt* GetGsPointer(std.gs* self)
	{
		return (std.gt*)(*(long*)self + 32L);
	}

	internal static unsafe bool IsNotEqualGu(std.gu* self, std.gu* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe bool IsEqualGu(std.gu* self, std.gu* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe std.gt* GetGuPointer(std.gu* self)
	{
		return (std.gt*)(*(long*)self + 32L);
	}

	internal static unsafe std.gu* FindGuByKey(std.gv* self, std.gu* result, std.dt* _Keyval)
	{
		*(long*)result = (long)Module1.etj(self, _Keyval);
		return result;
	}

	internal static unsafe std.gs* FindGsByKey(std.gv* self, std.gs* result, std.dt* _Keyval)
	{
		*(long*)result = (long)Module1.etj(self, _Keyval);
		return result;
	}

	internal static unsafe std.gu* CopyGvToGu(std.gv* self, std.gu* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe std.gs* CopyGvToGs(std.gv* self, std.gs* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void ResetGv(std.gv* self)
	{
		Module1.etk((std.it*)self, (std.jr*)self);
	}

	internal static unsafe AssimpImporter.aiBoneData* GetBoneAt(std.eq* self, ulong _Pos)
	{
		// aiBoneData elements lie 152 bytes apart, so _Pos 2 gives base+304; as with the 64-byte
		// accessor, no bounds check is made.
		return (AssimpImporter.aiBoneData*)((long)(_Pos * 152UL) + *(long*)self);
	}

	internal static unsafe AssimpImporter.aiBoneData* GetBoneAtIndex(std.eq* self, ulong _Pos)
	{
		return (AssimpImporter.aiBoneData*)((long)(_Pos * 152UL) + *(long*)self);
	}

	internal static unsafe void SetBoneAt(std.eq* self, AssimpImporter.aiBoneData* _Val)
	{
		Module1.etm(self, _Val);
	}

	internal static unsafe void ClearBones(std.eq* self)
	{
		Module1.ewu(self);
	}

	internal static unsafe bool IsNotEqualGw(std.gw* self, std.gw* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe std.gx* GetGwPointer(std.gw* self)
	{
		return (std.gx*)(*(long*)self + 32L);
	}

	internal static unsafe std.gw* FindGwByKey(std.gy* self, std.gw* result, std.dt* _Keyval)
	{
		*(long*)result = (long)Module1.eto(self, _Keyval);
		return result;
	}

	internal static unsafe std.gw* CopyGyToGw(std.gy* self, std.gw* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void ResetGy(std.gy* self)
	{
		Module1.etp((std.iv*)self, (std.ju*)self);
	}

	internal static unsafe bool IsNotEqualGz(std.gz* self, std.gz* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe std.gz* FindGzByKey(std.ft* self, std.gz* result, std.dt* _Keyval)
	{
		*(long*)result = (long)Module1.etq(self, _Keyval);
		return result;
	}

	internal static unsafe std.gz* CopyFtToGz(std.ft* self, std.gz* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void ResetFt(std.ft* self)
	{
		Module1.etr((std.ij*)self, (std.jv*)self);
	}

	internal static unsafe bool IsNotEqualHa(std.ha* self, std.ha* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe AssimpImporter.NodeTransform* GetNodeTransform(std.hb* self)
	{
		return (AssimpImporter.NodeTransform*)(*(long*)self);
	}

	internal static unsafe std.hb* CopyEnToHb(std.en* self, std.hb* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void SetNodeTransform(std.en* self, AssimpImporter.NodeTransform* _Val)
	{
		Module1.etu(self, _Val);
	}

	internal static unsafe void ResetEn(std.en* self)
	{
		Module1.exj(self);
	}

	internal static unsafe sbyte* DetachPointer(msclr.interop.details.hh* self)
	{
		// Gives the buffer to the caller and zeroes the holder, so a later FreePointer on this
		// holder passes 0 to hbb; from then on the caller owns the buffer.
		sbyte* result = (sbyte*)(*(long*)self);
		*(long*)self = 0L;
		return result;
	}

	internal static unsafe sbyte* GetPointer(msclr.interop.details.hh* self)
	{
		return (sbyte*)(*(long*)self);
	}

	internal static unsafe void FreePointer(msclr.interop.details.hh* self)
	{
		// Passes the stored address to hbb but leaves the word as it was.
		Module1.hbb(*(long*)self);
	}

	internal static unsafe msclr.interop.details.hh* AllocatePointer(msclr.interop.details.hh* self, ulong _size)
	{
		*(long*)self = (long)Module1.haz(_size);
		return self;
	}

	internal static unsafe char* GetCharPointer(msclr.interop.details.hi* self)
	{
		return (char*)(*(long*)self);
	}

	internal static unsafe void FreeCharPointer(msclr.interop.details.hi* self)
	{
		Module1.hbb(*(long*)self);
	}

	internal static unsafe msclr.interop.details.hi* AllocateCharBuffer(msclr.interop.details.hi* self, ulong _size)
	{
		*(long*)self = (long)Module1.haz((_size > 9223372036854775807UL) ? ulong.MaxValue : (_size * 2UL));
		return self;
	}

	internal static unsafe sbyte* GetCString(std.dt* self)
	{
		return Module1.exm((std.jd*)self);
	}

	internal static unsafe std.dt* AssignString(std.dt* self, std.dt* _Right)
	{
		// When both pointers name the same object, the method returns at once, so exp and exv
		// never run with source and destination aliased.
		bool flag = (nint)self == (nint)_Right;
		std.dt* result;
		if (flag)
		{
			result = self;
		}
		else
		{
			// exp runs on the destination before exv copies _Right into it.
			Module1.exp(self);
			Module1.exv(self, _Right);
			result = self;
		}
		return result;
	}

	internal static unsafe std.gz* InitGzFromNode(std.gz* self, std.ii* node, std.ij* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.gc* InitGcFromValue(std.gc* self, AssimpImporter.aiAnimationBreakInfo* value, std._Container_base0* container)
	{
		*(long*)self = (long)value;
		// Stores the element address directly, the form GetIteratorValue reads back without adding
		// an offset.
		return self;
	}

	internal static unsafe std.gf* InitGfFromNode(std.gf* self, std.ik* node, std.il* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.gg* InitGgFromNode(std.gg* self, std.ik* node, std.il* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.gk* InitGkFromNode(std.gk* self, std.im* node, std.io* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.bz* InitBzFromNode(std.bz* self, std.ip* node, std.iq* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.gu* InitGuFromNode(std.gu* self, std.ir* node, std.it* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.gs* InitGsFromNode(std.gs* self, std.ir* node, std.it* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.gw* InitGwFromNode(std.gw* self, std.iu* node, std.iv* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.hb* InitHbFromTransform(std.hb* self, AssimpImporter.NodeTransform* transform, std._Container_base0* container)
	{
		*(long*)self = (long)transform;
		return self;
	}

	internal static unsafe void ResetIz(std.iz* self)
	{
	}

	internal static unsafe std.gi* InitGiFromNode(std.gi* self, std.im* node, std.io* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe std.gq* InitGqFromNode(std.gq* self, std.ip* node, std.iq* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal static unsafe void ResetJd(std.jd* self)
	{
	}

	internal static unsafe ulong* MinULongPointer(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		// Ties keep _Left: (5, 5) returns _Left, while (7, 3) returns _Right.
		bool flag = *_Right >= *_Left;
		if (flag)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal static unsafe int* ForwardIntPointer(int* _Arg)
	{
		// These Forward* helpers return their argument unchanged and do nothing else.
		return _Arg;
	}

	internal static unsafe uint* ForwardUIntPointer(uint* _Arg)
	{
		return _Arg;
	}

	internal static unsafe aiString** ForwardStringPointers(aiString** _Arg)
	{
		return _Arg;
	}

	internal static unsafe aiMetadataEntry** ForwardMetadataEntryPointers(aiMetadataEntry** _Arg)
	{
		return _Arg;
	}

	internal static unsafe int* ForwardInt32Pointer(int* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.dt* ForwardStringArg(std.dt* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ResetIteratorRange(std.bx* _First, std.bx* _Last)
	{
	}

	internal static unsafe bool IsEqualFv(std.fv* _Left, std.fv* _Right)
	{
		return *(long*)_Left == *(long*)_Right;
	}

	internal static unsafe void ResetBzRange(std.bz* _First, std.bz* _Last)
	{
	}

	internal static unsafe AssimpImporter.ad.__l2.ey* ForwardAnimationKeyArg(AssimpImporter.ad.__l2.ey* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ad.__l2.ez* ForwardAnimationEzArg(AssimpImporter.ad.__l2.ez* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ad.__l2.fa* ForwardAnimationFaArg(AssimpImporter.ad.__l2.fa* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ad.__l2.fb* ForwardAnimationFbArg(AssimpImporter.ad.__l2.fb* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ac.__l2.fc* ForwardFcArg(AssimpImporter.ac.__l2.fc* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ac.__l2.fd* ForwardFdArg(AssimpImporter.ac.__l2.fd* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ac.__l2.fe* ForwardFeArg(AssimpImporter.ac.__l2.fe* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ac.__l2.ff* ForwardFfArg(AssimpImporter.ac.__l2.ff* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ae.__l2.fg* ForwardFgArg(AssimpImporter.ae.__l2.fg* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ae.__l2.fh* ForwardFhArg(AssimpImporter.ae.__l2.fh* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ae.__l2.fi* ForwardFiArg(AssimpImporter.ae.__l2.fi* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.ae.__l2.fj* ForwardFjArg(AssimpImporter.ae.__l2.fj* _Arg)
	{
		return _Arg;
	}

	internal static unsafe bool IsEqualString(std.dt* _Left, sbyte* _Right)
	{
		return Module1.fiv(_Left, _Right);
	}

	internal static unsafe std.ji* ForwardJiArg(std.ji* _Val)
	{
		return _Val;
	}

	internal static unsafe AssimpImporter.aiAnimationData* ForwardAnimationData(AssimpImporter.aiAnimationData* _Arg)
	{
		return _Arg;
	}

	internal static unsafe AssimpImporter.aiAnimationData* ForwardAnimationDataPointer(AssimpImporter.aiAnimationData* _Arg)
	{
		return _Arg;
	}

	internal static unsafe double* ForwardDoublePointer(double* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.ew* ForwardEwArg(std.ew* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.ev* ForwardEvArg(std.ev* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.eu* ForwardEuArg(std.eu* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.et* ForwardEtArg(std.et* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bz* ForwardBzArg(std.bz* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.jx* ForwardJxArg(std.jx* _Val)
	{
		return _Val;
	}

	internal static ulong ForwardULong(ulong _Len)
	{
		return _Len;
	}

	internal static unsafe std.dt* ForwardStringPointer(std.dt* _Val)
	{
		return _Val;
	}

	internal static unsafe void ResetJeRange(std.je* _Left, std.je* _Right)
	{
	}

	internal static unsafe std.je* ForwardJeArg(std.je* _Arg)
	{
		return _Arg;
	}

	internal static unsafe float GetVectorLength(bu* self)
	{
		// The result is sqrtf of whatever fcw computes from the vector, taken in single precision.
		float num = Module1.sqrtf(Module1.fcw(self));
		return num;
	}

	internal static unsafe std.gx* ForwardGxArg(std.gx* _Val)
	{
		return _Val;
	}

	internal static unsafe std.gt* ForwardGtArg(std.gt* _Val)
	{
		return _Val;
	}

	internal static unsafe std.gt* ForwardGtArgAlt(std.gt* _Val)
	{
		return _Val;
	}

	internal static unsafe std.fw* ForwardFwArg(std.fw* _Val)
	{
		return _Val;
	}

	internal static unsafe std.ga* ForwardGaArg(std.ga* _Val)
	{
		return _Val;
	}

	internal static unsafe std.fv* NormalizeFv(std.fv* self)
	{
		// Changes the iterator in place with frm and returns the same pointer.
		Module1.frm((std.ci*)self);
		return self;
	}

	internal static unsafe bool IsEqualGb(std.gb* self, std.gb* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe std.gb* InitGbFromValue(std.gb* self, AssimpImporter.aiAnimationBreakInfo* _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal static unsafe std.kh* InitKhFromNode(std.kh* self, std.ik* _Pnode, std.il* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal static unsafe std.ga* GetGfPointer(std.gf* self)
	{
		return (std.ga*)(*(long*)self + 28L);
	}

	internal static unsafe bool IsEqualGg(std.gg* self, std.gg* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe std.il* CastGhToIl(std.gh* self)
	{
		// The Cast* helpers reinterpret the same address as another type; nothing is converted or
		// copied.
		return (std.il*)self;
	}

	internal static unsafe std.il* CastGhToIlHelper(std.gh* self)
	{
		return (std.il*)self;
	}

	internal static unsafe std.jl* CastGhToJl(std.gh* self)
	{
		return (std.jl*)self;
	}

	internal static unsafe std.kj* InitKjFromNode(std.kj* self, std.im* _Pnode, std.io* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal static unsafe bool IsEqualGi(std.gi* self, std.gi* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe std.io* CastGjToIo(std.gj* self)
	{
		return (std.io*)self;
	}

	internal static unsafe std.jm* CastGjToJm(std.gj* self)
	{
		return (std.jm*)self;
	}

	internal static unsafe std.bz* CastBxToBz(std.bx* self)
	{
		return (std.bz*)self;
	}

	internal static unsafe std.ch* NormalizeCh(std.ch* self)
	{
		Module1.ewg((std.ci*)self);
		return self;
	}

	internal static unsafe std.fw* GetChPointer(std.ch* self)
	{
		return (std.fw*)(*(long*)self + 32L);
	}

	internal static unsafe bool IsNotEqualCi(std.ci* self, std.ci* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe std.ci* InitCiFromNode(std.ci* self, std.ip* _Pnode, std.iq* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal static unsafe std.ch* CopyBzToCh(std.bz* self, std.ch* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe std.bz* NormalizeBzValue(std.bz* self)
	{
		// Works on the same bz type as NormalizeBz but calls frm instead of ewg, so swapping one
		// for the other changes how the iterator moves.
		Module1.frm((std.ci*)self);
		return self;
	}

	internal static unsafe std.fw* GetBzEndPointer(std.bz* self)
	{
		// Computes the same address as GetBzPointer: node word plus 32.
		return (std.fw*)(*(long*)self + 32L);
	}

	internal static unsafe std.iq* CastGrToIq(std.gr* self)
	{
		return (std.iq*)self;
	}

	internal static unsafe std.jp* CastGrToJp(std.gr* self)
	{
		return (std.jp*)self;
	}

	internal static unsafe std.kp* InitKpFromNode(std.kp* self, std.ir* _Pnode, std.it* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal static unsafe std.gt* GetGsTailPointer(std.gs* self)
	{
		// Same computation as GetGsPointer, with the payload 32 bytes into the node.
		return (std.gt*)(*(long*)self + 32L);
	}

	internal static unsafe std.gt* GetGuTailPointer(std.gu* self)
	{
		return (std.gt*)(*(long*)self + 32L);
	}

	internal static unsafe std.it* CastGvToIt(std.gv* self)
	{
		return (std.it*)self;
	}

	internal static unsafe std.it* CastGvToItHelper(std.gv* self)
	{
		return (std.it*)self;
	}

	internal static unsafe std.jr* CastGvToJr(std.gv* self)
	{
		return (std.jr*)self;
	}

	internal static unsafe std.kr* InitKrFromNode(std.kr* self, std.iu* _Pnode, std.iv* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}
}
