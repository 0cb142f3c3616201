/*
 * Declares a callback that receives a changed parameter together with the parameters depending on
 * it, and enums for parameter kinds, display styles, pixel formats, received image formats and
 * visibility levels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace velvaLix
{
	#region Delegates

	public delegate void ParameterChangedCallBack(
		IParam ParamMain,
		List<IParam> DependentParameters
	);

	#endregion

	#region Enums

	public enum ParamRepresentation
	{
		PureValue,
		HexNumber,
		Linear,
		PopupCombo,
		FileSelect,
		FolderSelect,
		IpAddress
	}

	public enum ParamType
	{
		Category,
		Integer,
		Float,
		String,
		Command,
		Enum,
		Boolean,
		Byte,
		Short,
		ByteArray,
		Struct
	}

	public enum PixelType
	{
		Mono,
		Color,
		Polarized,
		None
	}

	public enum PortEventType
	{
		Error
	}

	public enum ReceiveImageType
	{
		RawImage,
		Bitmap
	}

	public enum Visibilitys
	{
		Beginner,
		Expert,
		Guru,
		Invisible,
		/// <summary>
		/// The explicit 999 keeps this apart from the levels above, which take 0 to 3 in
		/// declaration order.
		/// </summary>
		Undefined = 999
	}

	#endregion
}
