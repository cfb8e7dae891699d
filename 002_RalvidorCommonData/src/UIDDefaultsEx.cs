								/*
								 * Keeps a fixed table of lead descriptors and answers per-lead
								 * queries from it: type, subtype, name, sphere angles, alignment,
								 * units and display order. A static constructor maps each
								 * descriptor's UID value to its table position in a 1024-slot
								 * index, so every getter is one array lookup, and unlisted UIDs
								 * fall back to the first (NOP) entry. An 11-column scalp grid
								 * supports left/right mirroring, and three helpers project the
								 * stored angles to integer or polar coordinates. Further helpers
								 * classify leads, pair referents, pick montage joint types, and
								 * filter or sort descriptor lists.
								 */
								using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvidor.CommonData
{
	/*******************************************************************/
	public static class UIDDefaultsEx
	{
		/// <summary>
		/// Верхняя граница индексной таблицы
		/// </summary>
		public const short UIDValueMax = 1024;
		/// <summary>
		/// Именно такой структуры должна быть индексная таблица
		/// для быстрого поиска и анализа видов отведений
		/// </summary>
		private static short[] UIDIndex = new short[UIDValueMax];
		/// <summary>
		/// Таблица углов тета на ключевых уровнях
		/// </summary>
		private static float[] ThetaDef = {   0,  18,  36,  54,  72,  90, 108, 126, 144, 162, 180 };

		/// <summary>
		/// Таблица углов фи на ключевых уровнях
		/// </summary>
		private static float[] PhiDef =   {   0, -1,  22.5f,  45,  67.5f, 90, 112.5f, 135, 157.5f, -1, 180 };
		
		/// <summary>
		/// Таблица порядка сетки стандартной 10-20
		/// Angular side view of the grid is 11 columns x 9 rows  with exact (FPz) zero column
		/// UIDs sequence is Angular Left to Right, Up to Bottom
		/// </summary>
		public static UID?[][] ArrangeGrid = {
			new UID?[] {null,		UID.PG1,	null,	UID.FP1,	null,		UID.FPZ,	null,		UID.FP2,	null,	UID.PG2,	null},
			new UID?[] {null,		null,		null,	UID.AF7,	UID.AF3,	UID.AFZ,	UID.AF4,	UID.AF8,	null,	null,	null},
			new UID?[] {null, 		UID.F7,		UID.F5,	UID.F3,		UID.F1,		UID.FZ,		UID.F2,		UID.F4,		UID.F6,	UID.F8,	null},
			new UID?[] {null,	 	UID.FT7,	UID.FC5,UID.FC3,	UID.FC1,	UID.FCZ,	UID.FC2,	UID.FC4,	UID.FC6,UID.FT8,null},
			new UID?[] {null, 		UID.T3,		UID.C5,	UID.C3,		UID.C1,		UID.CZ,		UID.C2,		UID.C4,		UID.C6,	UID.T4,	null},
			new UID?[] {null, 		UID.TP7,	UID.CP5,UID.CP3,	UID.CP1,	UID.CPZ,	UID.CP2,	UID.CP4,	UID.CP6,UID.TP8,null},
			new UID?[] {null, 		UID.T5,		UID.P5, UID.P3,		UID.P1,		UID.PZ,		UID.P2,		UID.P4,		UID.P6,	UID.T6,	null},
			new UID?[] {null,null,null,		UID.PO7,UID.PO3,	UID.POZ,	UID.PO4,	UID.PO8,	null,	null,	null},
			new UID?[] {null,		UID.NZ,		null,	UID.O1,		null,		UID.OZ,		null,		UID.O2,		null,	null,	null},
		};


		/// <summary>
		/// Список всех описателей отведений
		/// для быстрого доступа через индексную таблицу для скорости
		/// должен быть в алфавитном порядке
		/// </summary>
		private static UIDDescriptionEx[] uidlist = new UIDDescriptionEx[]
		{
			new UIDDescriptionEx(UID.NOP,		UTID.NOP,	USTID.None,				"?",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.NOREF,		UTID.SRV,	USTID.None,				"-",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.RF,		UTID.REF,	USTID.None,				"REF|RF|Ref",		5f,					82.5f, 0, GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.AV,		UTID.REF,	USTID.Average,			"Av",		15f,				10f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.AVL,		UTID.REF,	USTID.Average,			"AvL",		5f,					15f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.AVR,		UTID.REF,	USTID.Average,			"AvR",		95f,				15f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.AVW,		UTID.REF,	USTID.Average,			"AvW",		85f,				10f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.N,			UTID.REF,	USTID.None,				"N",		95f,				82.5f, 0, GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.N1,		UTID.SRV,	USTID.None,				"N1|N",		95f,				82.5f, 0, GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.N2,		UTID.SRV,	USTID.None,				"N2|N",		5f,					82.5f, 0, GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.A1, 		UTID.REF,	USTID.None,				"A1",		5f,					70f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.A2,		UTID.REF,	USTID.None,				"A2",		95f,				70f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.AARF,		UTID.REF,	USTID.None,				"AA",		15f,				95f, 0,		GenericAlign.None,	MeasureUnits.None),
			new UIDDescriptionEx(UID.BIO1,		UTID.BIO,	USTID.EEGExt2,			"Poly1|Poly1+|Bio1",			15f,				105f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO2,		UTID.BIO,	USTID.EEGExt2,			"Poly2|Poly2+|Bio2",			28f,				105f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO3,		UTID.BIO,	USTID.EEGExt2,			"Poly3|Poly3+|Bio3",			41f,				105f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO4,		UTID.BIO,	USTID.EEGExt2,			"Poly4|Poly4+|Bio4",			54f,				105f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO5,		UTID.BIO,	USTID.EEGExt2,			"Poly5|Poly5+|Bio5",			67f,				105f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO6,		UTID.BIO,	USTID.EEGExt2,			"Poly6|Poly6+|Bio6",			80f,				105f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO7,		UTID.BIO,	USTID.EEGExt2,			"Poly7|Poly7+|Bio7",			93f,				105f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO8,		UTID.BIO,	USTID.EEGExt2,			"Poly8|Poly8+|Bio8",			106f,				105f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO1N,		UTID.SRV,	USTID.BIOSup,				"Poly1N|Poly1-|Bio1N",			15f,				120f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO2N,		UTID.SRV,	USTID.BIOSup,				"Poly2N|Poly2-|Bio2N",			28f,				120f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO3N,		UTID.SRV,	USTID.BIOSup,				"Poly3N|Poly3-|Bio3N",			41f,				120f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO4N,		UTID.SRV,	USTID.BIOSup,				"Poly4N|Poly4-|Bio4N",			54f,				120f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO5N,		UTID.SRV,	USTID.BIOSup,				"Poly5N|Poly5-|Bio5N",			67f,				120f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO6N,		UTID.SRV,	USTID.BIOSup,				"Poly6N|Poly6-|Bio6N",			80f,				120f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO7N,		UTID.SRV,	USTID.BIOSup,				"Poly7N|Poly7-|Bio7N",			93f,				120f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.BIO8N,		UTID.SRV,	USTID.BIOSup,				"Poly8N|Poly8-|Bio8N",			106f,				120f, 0,	GenericAlign.None,	MeasureUnits.V), 
			new UIDDescriptionEx(UID.REOB1,		UTID.SRV,	USTID.None,				"FMdRb",	-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOB2,		UTID.SRV,	USTID.None,				"FMsRb",	-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOB3,		UTID.SRV,	USTID.None,				"OMdRb",	-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOB4,		UTID.SRV,	USTID.None,				"OMsRb",	-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOB5,		UTID.SRV,	USTID.None,				"ZMdRb",	-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOB6,		UTID.SRV,	USTID.None,				"ZMsRb",	-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOB7,		UTID.SRV,	USTID.None,				"QMdRb",	-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOB8,		UTID.SRV,	USTID.None,				"QMsRb",	-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOD1,		UTID.REO,	USTID.None,				"FMd",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOD2,		UTID.REO,	USTID.None,				"FMs",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOD3,		UTID.REO,	USTID.None,				"OMd",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOD4,		UTID.REO,	USTID.None,				"OMs",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOD5,		UTID.REO,	USTID.None,				"ZMd",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOD6,		UTID.REO,	USTID.None,				"ZMs",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOD7,		UTID.REO,	USTID.None,				"QMd",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.REOD8,		UTID.REO,	USTID.None,				"QMs",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Ohm),
			new UIDDescriptionEx(UID.CHR,		UTID.PULSE,	USTID.EEGExt2,			"HR",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.CHR),
			new UIDDescriptionEx(UID.SAT,		UTID.PULSE,	USTID.EEGExt2,			"SpO2",		-1f,				-1f, 0,		GenericAlign.None,	MeasureUnits.Saturation),
			new UIDDescriptionEx(UID.FP1,		UTID.EEG,	USTID.EEGBase,			"Fp1",		PhiDef[0],			ThetaDef[ 1], 100, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.FP2,		UTID.EEG,	USTID.EEGBase,			"Fp2",		PhiDef[10],			ThetaDef[ 1], 102, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.F7,		UTID.EEG,	USTID.EEGBase,			"F7|T1",		PhiDef[ 0],			ThetaDef[ 3], 131, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.F3,		UTID.EEG,	USTID.EEGBase,			"F3",		PhiDef[ 3],			ThetaDef[ 3], 133, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.FZ,		UTID.EEG,	USTID.EEGBase | USTID.EEGCentral,				"Fz",		PhiDef[ 5],			ThetaDef[ 3], 135, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.F4,		UTID.EEG,	USTID.EEGBase,			"F4",		PhiDef[ 7],			ThetaDef[ 3], 137, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.F8,		UTID.EEG,	USTID.EEGBase,			"F8|T2",		PhiDef[10],			ThetaDef[ 3], 139, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.T3,		UTID.EEG,	USTID.EEGBase,			"T3|T7|C7",		PhiDef[ 0],			ThetaDef[ 5], 171, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.C3,		UTID.EEG,	USTID.EEGBase,			"C3",		PhiDef[ 3],			ThetaDef[ 5], 173, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.CZ,		UTID.EEG,	USTID.EEGBase | USTID.EEGCentral,				"Cz",		PhiDef[ 5],			ThetaDef[ 5], 175, GenericAlign.Left,   MeasureUnits.V),
			new UIDDescriptionEx(UID.C4,		UTID.EEG,	USTID.EEGBase,			"C4",		PhiDef[ 7],			ThetaDef[ 5], 177, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.T4,		UTID.EEG,	USTID.EEGBase,			"T4|T8|C8",		PhiDef[10],			ThetaDef[ 5], 179, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.T5,		UTID.EEG,	USTID.EEGBase,			"T5|P7"	, PhiDef[ 0],			ThetaDef[ 7], 211, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.P3,		UTID.EEG,	USTID.EEGBase,			"P3"	,  PhiDef[ 3],			ThetaDef[ 7], 213, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.PZ,		UTID.EEG,	USTID.EEGBase | USTID.EEGCentral,				"Pz"	, PhiDef[ 5],			ThetaDef[ 7], 215, GenericAlign.Left,   MeasureUnits.V),
			new UIDDescriptionEx(UID.P4,		UTID.EEG,	USTID.EEGBase,			"P4"	, PhiDef[ 7],			ThetaDef[ 7], 217, GenericAlign.Right,  MeasureUnits.V),
			new UIDDescriptionEx(UID.T6,		UTID.EEG,	USTID.EEGBase,			"T6|P8"	, PhiDef[10],			ThetaDef[ 7], 219, GenericAlign.Right,  MeasureUnits.V),
			new UIDDescriptionEx(UID.O1,		UTID.EEG,	USTID.EEGBase,			"O1"	, PhiDef[ 0],			ThetaDef[ 9], 261, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.O2,		UTID.EEG,	USTID.EEGBase,			"O2"	, PhiDef[10],			ThetaDef[ 9], 263, GenericAlign.Right,  MeasureUnits.V),
			new UIDDescriptionEx(UID.FPZ,		UTID.EEG,	USTID.EEGSup | USTID.EEGCentral,			"Fpz"	, PhiDef[ 0],			ThetaDef[ 0], 101, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.OZ,		UTID.EEG,	USTID.EEGSup | USTID.EEGCentral,			"Oz"	, PhiDef[ 0],			ThetaDef[10], 262, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.PG1,		UTID.EEG,	USTID.EEGExt2,			"Pg1"	, 40f,							8f, 300,            GenericAlign.Left,  MeasureUnits.V),
			new UIDDescriptionEx(UID.PG2,		UTID.EEG,	USTID.EEGExt2,			"Pg2"	, 60f,							8f, 301,            GenericAlign.Right, MeasureUnits.V),
			new UIDDescriptionEx(UID.NZ,		UTID.EEG,	USTID.EEGExt2 | USTID.EEGSup,			"Nz"	, 50f,							8f, 302,            GenericAlign.None,  MeasureUnits.V),

			new UIDDescriptionEx(UID.FT7,		UTID.EEG,	USTID.EEGExt3,			"FT7|FC7",		PhiDef[ 0],			ThetaDef[ 4], 151, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.FC3,		UTID.EEG,	USTID.EEGExt3,			"FC3",		PhiDef[ 3],			ThetaDef[ 4], 153, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.FCZ,		UTID.EEG,	USTID.EEGExt3 | USTID.EEGCentral,				"FCz",		PhiDef[ 5],			ThetaDef[ 4], 155, GenericAlign.Right,  MeasureUnits.V),
			new UIDDescriptionEx(UID.FC4,		UTID.EEG,	USTID.EEGExt3,			"FC4",		PhiDef[ 7],			ThetaDef[ 4], 157, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.FT8,		UTID.EEG,	USTID.EEGExt3,			"FT8|FC8",		PhiDef[10],			ThetaDef[ 4], 159, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.TP7,		UTID.EEG,	USTID.EEGExt3,			"TP7|CP7",		PhiDef[ 0],			ThetaDef[ 6], 191, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.CP3,		UTID.EEG,	USTID.EEGExt3,			"CP3",		PhiDef[ 3],			ThetaDef[ 6], 193, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.CPZ,		UTID.EEG,	USTID.EEGExt3 | USTID.EEGCentral,				"CPz",		PhiDef[ 5],			ThetaDef[ 6], 195, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.CP4,		UTID.EEG,	USTID.EEGExt3,			"CP4",		PhiDef[ 7],			ThetaDef[ 6], 197, GenericAlign.Right,  MeasureUnits.V),
			new UIDDescriptionEx(UID.TP8,		UTID.EEG,	USTID.EEGExt3,			"TP8|CP8",		PhiDef[10],			ThetaDef[ 6], 199, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.FC5,		UTID.EEG,	USTID.EEGExtLo,			"Fc5",		PhiDef[ 2],			ThetaDef[ 4], 152, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.FC6,		UTID.EEG,	USTID.EEGExtLo,			"Fc6",		PhiDef[ 8],			ThetaDef[ 4], 158, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.C5,		UTID.EEG,	USTID.EEGExtLo,			"C5",		PhiDef[ 2],			ThetaDef[ 5], 172, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.C1,		UTID.EEG,	USTID.EEGExtLo,			"C1",		PhiDef[ 4],			ThetaDef[ 5], 174, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.C2,		UTID.EEG,	USTID.EEGExtLo,			"C2",		PhiDef[ 6],			ThetaDef[ 5], 176, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.C6,		UTID.EEG,	USTID.EEGExtLo,			"C6",		PhiDef[ 8],			ThetaDef[ 5], 178, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.CP5,		UTID.EEG,	USTID.EEGExtLo,			"Cp5",		PhiDef[ 2],			ThetaDef[ 6], 192, GenericAlign.Left,   MeasureUnits.V),
			new UIDDescriptionEx(UID.CP1,		UTID.EEG,	USTID.EEGExtLo,			"Cp1",		PhiDef[ 4],			ThetaDef[ 6], 194, GenericAlign.Left,   MeasureUnits.V),
			new UIDDescriptionEx(UID.CP2,		UTID.EEG,	USTID.EEGExtLo,			"Cp2",		PhiDef[ 6],			ThetaDef[ 6], 196, GenericAlign.Right,  MeasureUnits.V),
			new UIDDescriptionEx(UID.CP6,		UTID.EEG,	USTID.EEGExtLo,			"Cp6",		PhiDef[ 8],			ThetaDef[ 6], 198, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.P5,		UTID.EEG,	USTID.EEGExtLo,			"P5",		PhiDef[ 2],			ThetaDef[ 7], 212, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.P1,		UTID.EEG,	USTID.EEGExtLo,			"P1",		PhiDef[ 4],			ThetaDef[ 7], 214, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.P2,		UTID.EEG,	USTID.EEGExtLo,			"P2",		PhiDef[ 6],			ThetaDef[ 7], 216, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.P6,		UTID.EEG,	USTID.EEGExtLo,			"P6",		PhiDef[ 8],			ThetaDef[ 7], 218, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.PO7,		UTID.EEG,	USTID.EEGExtLo,			"Po7",		PhiDef[ 0],			ThetaDef[ 8], 241, GenericAlign.Left,   MeasureUnits.V),
			new UIDDescriptionEx(UID.PO3,		UTID.EEG,	USTID.EEGExtLo,			"Po3",		PhiDef[ 3],			ThetaDef[ 8], 242, GenericAlign.Left,   MeasureUnits.V),
			new UIDDescriptionEx(UID.POZ,		UTID.EEG,	USTID.EEGExtLo | USTID.EEGCentral,				"Poz",		PhiDef[ 5],			ThetaDef[ 8], 243, GenericAlign.Right, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.PO4,		UTID.EEG,	USTID.EEGExtLo,			"Po4",		PhiDef[ 7],			ThetaDef[ 8], 244, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.PO8,		UTID.EEG,	USTID.EEGExtLo,			"Po8",		PhiDef[10],			ThetaDef[ 8], 245, GenericAlign.Right,	MeasureUnits.V),

			new UIDDescriptionEx(UID.AF7,		UTID.EEG,	USTID.EEGExtHi,			"Af7",	PhiDef[ 0],			ThetaDef[ 2], 123, GenericAlign.Left, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.AF3,		UTID.EEG,	USTID.EEGExtHi,			"Af3",	PhiDef[ 3],			ThetaDef[ 2], 124, GenericAlign.Left,  	MeasureUnits.V),
			new UIDDescriptionEx(UID.AFZ,		UTID.EEG,	USTID.EEGExtHi | USTID.EEGCentral,				"Afz|GND",	PhiDef[ 5],			ThetaDef[ 2], 125, GenericAlign.Right,  MeasureUnits.V),
			new UIDDescriptionEx(UID.AF4,		UTID.EEG,	USTID.EEGExtHi,			"Af4",	PhiDef[ 7],			ThetaDef[ 2], 126, GenericAlign.Right, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.AF8,		UTID.EEG,	USTID.EEGExtHi,			"Af8",	PhiDef[10],			ThetaDef[ 2], 127, GenericAlign.Right, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.F5,		UTID.EEG,	USTID.EEGExtHi,			"F5",	PhiDef[ 2],			ThetaDef[ 3], 132, GenericAlign.Left, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.F1,		UTID.EEG,	USTID.EEGExtHi,			"F1",	PhiDef[ 4],			ThetaDef[ 3], 134, GenericAlign.Left, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.F2,		UTID.EEG,	USTID.EEGExtHi,			"F2",	PhiDef[ 6],			ThetaDef[ 3], 136, GenericAlign.Right, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.F6,		UTID.EEG,	USTID.EEGExtHi,			"F6",	PhiDef[ 8],			ThetaDef[ 3], 138, GenericAlign.Right, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.FC1,		UTID.EEG,	USTID.EEGExtHi,			"Fc1",	PhiDef[ 4],			ThetaDef[ 4], 154, GenericAlign.Left,	MeasureUnits.V),
			new UIDDescriptionEx(UID.FC2,		UTID.EEG,	USTID.EEGExtHi,			"Fc2",	PhiDef[ 6],			ThetaDef[ 4], 156, GenericAlign.Right,	MeasureUnits.V),
			new UIDDescriptionEx(UID.EVENT,		UTID.SRV,	USTID.None,				"event",	-1f,				-1f, 0,		GenericAlign.None,  MeasureUnits.Trigger),
			new UIDDescriptionEx(UID.INFO,		UTID.SRV,	USTID.None,				"info",		-1f,				-1f, 0,		GenericAlign.None,  MeasureUnits.Trigger),
			new UIDDescriptionEx(UID.AADIFF,	UTID.EEG,	USTID.EEGSup,			"[A1A2]",	-1f,				-1f, 999,	GenericAlign.None, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.A1_ACT,	UTID.EEG,	USTID.EEGSup,			"[A1]",		-1f,				-1f, 999,	GenericAlign.None, 	MeasureUnits.V),
			new UIDDescriptionEx(UID.A2_ACT,	UTID.EEG,	USTID.EEGSup,			"[A2]",		-1f,				-1f, 999,	GenericAlign.None, 	MeasureUnits.V),
			//COMPLEX0 should be placed only at the END of indices list !!!!!
			new UIDDescriptionEx(UID.COMPLEX0	,UTID.EEG	,USTID.None			,"CPX"	, -1,			 -1, 0, GenericAlign.None,  MeasureUnits.V),
			//SEP should be placed only at the END of list !!!!!
			new UIDDescriptionEx(UID.SEP		,UTID.SRV	,USTID.None			,""	, -1,			 -1, 0, GenericAlign.None,  MeasureUnits.None),
		};
				

		/// <summary>
		/// static constructor
		/// создание индексной таблицы вызывается при первом обращении к UIDDefaults
		/// </summary>
		static UIDDefaultsEx()
		{
			int i;
			short sx;

			// Zero-filling means any UID value with no descriptor resolves to table position 0,
			// the NOP entry named "?". That is what lets the getters below return NOP values
			// instead of failing on unknown leads.
			for (i = 0; i < UIDIndex.Length; i++)
				UIDIndex[i] = 0;
			// Each descriptor stores its own table position under its numeric UID value. A UID
			// value of 1024 or more would throw IndexOutOfRangeException here. If two descriptors
			// shared a UID, the later one would win.
			for (i = 0; i < uidlist.Length; i++)
			{
				sx = (short)uidlist[i].uid;
				UIDIndex[sx] = (short)i;
			}
			// Finds the table position of the COMPLEX0 descriptor. If it were absent, uidx would
			// stay 0 and the whole complex range would map to the NOP entry.
			short uidx = 0;
			for (i = 0; i < uidlist.Length; i++)
			{
				if (uidlist[i].uid == UID.COMPLEX0)
				{
					uidx = (short)i;
					break;
				}
			}
			// Every UID from COMPLEX0 through COMPLEX52 is pointed at the single COMPLEX0
			// descriptor, overwriting whatever the previous pass stored for those values. This
			// runs after that pass so the shared mapping takes precedence.
			for (UID uid = UID.COMPLEX0; uid <= UID.COMPLEX52; uid++)
				UIDIndex[(int)uid] = uidx;
		}

		
		/// <summary>
		/// Scans the grid row by row, left to right, and reports the first cell equal to uid; null
		/// cells never match a UID. When uid is not on the grid, Row and Col are left exactly as
		/// passed in, which is why GetOppositeUID seeds them with -1.
		/// </summary>
		static public void GetArrangeIndices(UID uid, ref int Row, ref int Col)
		{
			for (int i = 0; i < ArrangeGrid.Length; i++)
			{
				for (int j = 0; j < ArrangeGrid[i].Length; j++)
				{
					if (uid == ArrangeGrid[i][j])
					{
						Row = i;
						Col = j;
						return;
					}
				}
			}
		}
		/// <summary>
		/// Mirrors a grid lead across the centre column, keeping its row. Example: T3 sits at row
		/// 4, column 1, and the mirror column is 11 - 1 - 1 = 9, which holds T4. A centre-column
		/// lead such as Cz (column 5) mirrors onto itself and yields UID.NOP. So does a lead off
		/// the grid, or one whose mirror cell is empty: Nz at row 8, column 1 reflects to a null
		/// cell.
		/// </summary>
		static public UID GetOppositeUID(UID uid)
		{
			int Row = -1;
			int Col = -1;
			UIDDefaultsEx.GetArrangeIndices(uid, ref Row, ref Col);
			
			if (Row != -1 && Col != -1)
			{
				// The width is taken from row 0, so the reflection depends on every row having
				// that same length; all eleven-cell rows here do.
				int OppCol = UIDDefaultsEx.ArrangeGrid[0].Length - Col - 1;
				
				if (OppCol != Col)
				{
					var oppUID = UIDDefaultsEx.ArrangeGrid[Row][OppCol];
					if (oppUID != null)
						return oppUID.Value;
				}
			}

			return UID.NOP;
		}
		/// <summary>
		/// Число определенных в этом модуле отведений
		/// </summary>
		static public int Count { get { return uidlist.Length; } }

		/// <summary>
		/// Поиск индекса массива, где лежит описатель отведения с заданной UID
		/// возвращает 0 если UID не найден
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		static private int GetIndex(UID uid)
		{
			// This is a direct lookup with no search: the UID's numeric value indexes UIDIndex.
			// Values without a descriptor give 0, so callers such as GetType or GetPhi read the
			// NOP entry. Values outside 0..1023 throw IndexOutOfRangeException.
			int i = (int)uid;
			i = (int)UIDIndex[i];
			return i;
		}

		/// <summary>
		/// Получить значение ТИПА
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		static public UTID GetType(UID uid) { return uidlist[GetIndex(uid)].Type; }
		/// <summary>
		/// Получить значение ПОДТИПА
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		static public USTID GetSubType(UID uid) { return uidlist[GetIndex(uid)].SubType; }
		
		/// <summary>
		/// Получить строку, содержащую название отведения или имена отведений, разделенные вертикальной чертой.
		/// </summary>
		/// <param name="Index"></param>
		/// <param name="AlternateIndex"></param>
		/// <returns></returns>
		static public string GetName(int Index, int AlternateIndex = 0)
		{
			// Index is a position in the descriptor table, not a UID value, and an out-of-range
			// position throws. A name containing '|' holds aliases, and AlternateIndex picks one
			// of them. A negative or too-large choice falls back to the first alias. Example:
			// "T3|T7|C7" with AlternateIndex 1 gives "T7", and with 5 gives "T3".
			string str= uidlist[Index].Name;

			if (str.Contains('|'))
			{
				string[] strings = str.Split('|');
				if (AlternateIndex >= 0 && AlternateIndex < strings.Length)
					return strings[AlternateIndex];
				else return strings[0];
			}
			else return str;
		}
		
		/// <summary>
		/// Получить строку, содержащую название отведения или имена отведений, разделенные вертикальной чертой.
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="AlternateIndex">Индекс альтернативного названия, когда одному UID присваивается несколько разных имён</param>
		/// <returns></returns>
		static public string GetName(UID uid, int AlternateIndex = 0)
		{
			// Resolves the UID to a table position and delegates to the positional overload.
			// Unknown UIDs map to position 0 and so return the NOP name "?".
			int i = GetIndex(uid);
			if (i >= 0) return GetName(i, AlternateIndex);
			else return "";
		}

		/// <summary>
		/// Angles come straight from the descriptor. Scalp leads take them from PhiDef and
		/// ThetaDef: F3 has phi PhiDef[3] = 45 and theta ThetaDef[3] = 54. Many service and
		/// reference entries hold -1 for both.
		/// </summary>
		static public float GetPhi(UID uid) { return uidlist[GetIndex(uid)].fPhi; }
		static public float GetTheta(UID uid) { return uidlist[GetIndex(uid)].fTheta; }
		/// <summary>
		/// Projects degree angles onto a plane scaled by r, and the int casts truncate toward zero.
		/// Uncorrected, x = -r·cos(phi)·sin(theta) and y = -r·cos(theta). Example, T3 with phi 0,
		/// theta 90 and r 100: x = -100 and y = 0.
		/// </summary>
		static public void SphereToDecart(double phi_deg, double theta_deg, double r, ref int x, ref int y, bool ProjectionCorrection = true)
		{
			double radphi = Math.PI * phi_deg / 180.0;
			double radtheta = Math.PI * theta_deg / 180.0;
			double t = radtheta;
			double phi = radphi;
			if (ProjectionCorrection)
			{
				// The correction first shifts theta by 0.18·sin(phi)·cos(theta) rad and phi by
				// 0.40·cos(phi) rad, then stretches x by 1.1. For T3 (phi 0, theta 90, r 100),
				// theta is unchanged and phi becomes 0.40 rad, so x = -100·1.1·0.921 ≈ -101 and y
				// = 0. For Fz (phi 90, theta 54), phi stays π/2 while theta grows by about 0.106
				// rad, giving y ≈ -0.50r instead of -0.59r.
				t += Math.Sin(radphi) * 0.18 * Math.Cos(radtheta);
				phi += Math.Cos(radphi) * 0.40;
				x = (int)(-r * 1.1 * Math.Cos(phi) * Math.Sin(t));
				y = (int)(-r * Math.Cos(t));
			}
			else
			{
				x = (int)(-r * Math.Cos(phi) * Math.Sin(t));
				y = (int)(-r * Math.Cos(t));
			}
		}

	/***********************************************************/
		/// <summary>
		/// сферическая к декартовой
		/// </summary>
		/// <param name="phi"></param>
		/// <param name="theta"></param>
		/// <param name="r"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		static public  void SphereToDecart(double phi, double theta, double r, ref int x, ref int y,  ref int z)
		{
			// The 3D conversion puts cos(theta) on x and splits the sin(theta) part between y (cos
			// phi) and z (sin phi). Example, phi 90, theta 90 and r 100: x = 0, y = 0 and z = 100
			// + 15 = 115.
			phi = (Math.PI * phi) / 180;
			theta = (Math.PI * theta) / 180;
			// The constant 15 is added after the int cast and applies to every point, so z is
			// always offset from the plain spherical value.
			z = (int)(r * Math.Sin(theta) * Math.Sin(phi)) + 15;
			y = (int)(r * Math.Sin(theta) * Math.Cos(phi));
			x = (int)(r * Math.Cos(theta));

		}


		/***********************************************************/
		/// <summary>
		/// сферические координаты в проекции на верхний полюс сферы
		/// p_theta - расстояние от верхнего полюса сферы в процентах от радиуса
		/// p_phi - угол
		/// </summary>
		/// <param name="phi_deg"></param>
		/// <param name="theta_deg"></param>
		/// <param name="p_phi"></param>
		/// <param name="p_theta"></param>
		/// <param name="r"></param>
		static public void SphereToTopPoleSphere(double phi_deg, double theta_deg, ref double p_phi, ref double p_theta, double r)
		{
			// Computes the same uncorrected plane point as the 2D SphereToDecart, without
			// truncation. It then re-expresses that point in polar form around the top pole: p_phi
			// in degrees within [0, 360), and p_theta as distance from the pole scaled so that
			// radius r maps to 90.
			double radphi = Math.PI * phi_deg / 180.0;
			double radtheta = Math.PI * theta_deg / 180.0;
			double t = radtheta;
			double phi = radphi;
			double x = -(r * Math.Cos(phi) * Math.Sin(t));
			double y = -(r * Math.Cos(t));
			double length = Math.Sqrt(x * x + y * y);
			// For these formulas the length cannot mathematically exceed r. The clamp keeps
			// p_theta at most 90 when floating-point rounding pushes it slightly over.
			if (length > r) length = r;
			// Atan2 is negated, so a point with y below 0 gets an angle in (0, 180]. A point with
			// y ≥ 0 gets a non-positive angle and has 360 added. Example, phi 90 and theta 126: y
			// ≈ +0.588r and x ≈ 0, so Atan2 ≈ 90° and p_phi ≈ -90 + 360 = 270.
			p_phi = -Math.Atan2(y, x) * 180.0 / Math.PI;
			if (y >= 0) p_phi = 360.0 + p_phi;
			// Only a point with y = 0 and x > 0 lands on exactly 360; this maps it back to 0 to
			// keep the range half-open.
			if (p_phi == 360) p_phi = 0;
			// Example, T3 with phi 0 and theta 90: x = -r and y is a tiny negative value, so p_phi
			// = 180 and p_theta = 90·r/r = 90.
			p_theta = 90.0 * length / r;
		}

		/// <summary>
		/// получить выравнивание по умолчанию
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		static public GenericAlign GetDefaultAlign(UID uid)
		{
			// As with every getter, an unlisted UID reads the NOP entry, which gives
			// GenericAlign.None here.
			return uidlist[GetIndex(uid)].DefaultAlign;
		}

		/// <summary>
		/// получить единицы измерений
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		static public MeasureUnits GetMeasureUnits(UID uid)
		{
			// Unlisted UIDs give MeasureUnits.None from the NOP entry. Every COMPLEX value gives V
			// from the shared COMPLEX0 entry.
			return uidlist[GetIndex(uid)].MeasureUnit;
		}

		/// <summary>
		/// Получить UID по отображаемому имени
		/// </summary>
		static public UID GetUIDByName(string UIDName, bool CaseSensitive = false)
		{
			// UIDName must not be null, since Trim is called on it. The loops start at position 1,
			// so the NOP entry "?" never matches. GetName runs with the default AlternateIndex 0,
			// so only each entry's first alias is compared: "T3" finds UID.T3, while "T7" finds
			// nothing. The first matching table position wins.
			UIDName = UIDName.Trim();

			if (CaseSensitive)
			{
				for (int i = 1; i < uidlist.Length; i++)
				{
					string name = GetName(i);
					if (name == UIDName) return uidlist[i].uid;
				}
			}
			else
			{
				// Both sides are upper-cased with ToUpper, which follows the current culture. For
				// example, "fpz" becomes "FPZ" and matches the "Fpz" entry.
				UIDName = UIDName.ToUpper();
				for (int i = 1; i < uidlist.Length; i++)
				{
					string name = GetName(i).ToUpper();
					if (name == UIDName) return uidlist[i].uid;
				}
			}

			if (UIDName == "AA")
				return UID.AADIFF;

			// Reached when no entry's first alias matched the trimmed name.
			return UID.INVALID;
		}

		static public bool IsAAReferent(UID uid)
		{
			// This is a membership test only: RF, AARF, A1 and A2 count. The Average referents AV,
			// AVL, AVR and AVW are handled separately by IsAverageReferent.
			return uid == UID.RF || uid == UID.AARF || uid == UID.A1 || uid == UID.A2;
		}
		static public bool IsAAReferentValid(UID uid, bool AAAvailable)
		{
			// Without AA available, A1 and A2 are rejected; with it, RF is rejected. Every other
			// UID returns true, including ones that are not referents at all, so this does not by
			// itself check that uid is a referent.
			if (!AAAvailable)
			{
				if (uid == UID.A1 || uid == UID.A2)
					return false;
			}
			else
			{
				if (uid == UID.RF)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Returns True if UID is one of the Average referents
		/// </summary>
		static public bool IsAverageReferent(this UID uid)
		{
			// Declared as an extension method, so it can also be called as
			// uid.IsAverageReferent().
			return uid == UID.AV || uid == UID.AVL || uid == UID.AVR || uid == UID.AVW;
		}
		/// <summary>
		/// True for the COMPLEX leads, COMPLEX0 up to (not including) COMPLEXLAST.
		/// </summary>
		static public bool IsComplex(this UID uid)
		{
			// This is a range test on numeric UID values: every value from COMPLEX0 up to but
			// excluding COMPLEXLAST counts, whatever its name.
			return uid >= UID.COMPLEX0 && uid < UID.COMPLEXLAST;
		}
		/// <summary>
		/// True when the lead's type has a bit in the type mask; a mask of 0 (NOP) takes no lead.
		/// </summary>
		static public bool BelongsUIDTypeSet(UTID TypeMask, UID uid)
		{
			// Bitwise test, so TypeMask may combine several UTID values. An unlisted uid takes the
			// NOP entry's type.
			return (TypeMask & GetType(uid)) != 0;
		}
		static public bool IsEmitter(UTID type)
		{
			// Exactly these five types count as emitters; REF, SRV and any other type do not.
			return type == UTID.BIO || type == UTID.EEG || type == UTID.REO || type == UTID.MIO || type == UTID.PULSE;
		}
		static public bool IsEmitter(UID uid)
		{
			// Unlisted UIDs resolve to the NOP entry's type and so are not emitters.
			return IsEmitter(UIDDefaultsEx.GetType(uid));
		}
		static public bool IsEvent(UID uid)
		{
			return uid == UID.EVENT;
		}
		static public bool IsCenterUID(UID uid)
		{
			// Requires the EEGCentral bit in the subtype. The table sets it on centre-column
			// entries such as Fz, Cz, Pz, Fpz and Oz. Unlisted UIDs get USTID.None and return
			// false.
			USTID subtype = UIDDefaultsEx.GetSubType(uid);
			return (subtype & USTID.EEGCentral) == USTID.EEGCentral;
		}
		/// <summary>
		/// Функция проверяет, являются ли опорные отведения парными.
		/// </summary>
		/// <param name="uid1">UID первого опорного отведения для проверки.</param>
		/// <param name="uid2">UID второго опорного отведения для проверки.</param>
		/// <returns>TRUE, если опорные отведения парные или совпадают, иначе FALSE.</returns>
		static public bool AreCognateReferents(UID uid1, UID uid2)
		{
			// Identical UIDs always count as cognate, even when they are not referents. Otherwise
			// only the A1/A2 and AVL/AVR pairs match, in either order, and only when uid1 is below
			// GUID_UIDEND. AV with AVW, for instance, is not a pair.
			if (uid1 == uid2)
				return true;
			else
			{
				if (uid1 < UID.GUID_UIDEND)
				{
					if (uid1 == UID.A1 && uid2 == UID.A2)
						return true;
					if (uid1 == UID.A2 && uid2 == UID.A1)
						return true;
					if (uid1 == UID.AVL && uid2 == UID.AVR)
						return true;
					if (uid1 == UID.AVR && uid2 == UID.AVL)
						return true;
				}
				return false;
			}
		}


		static public bool BelongsProcessingLeadSet(ProcessingLeadSet LeadSet, UTID UIDType)
		{
			// EEG and BIO types pass only when every bit of their flag is set in LeadSet. Any
			// other type passes only when LeadSet equals ANY exactly. A set holding just the EEG
			// and BIO flags therefore excludes REO and PULSE leads.
			switch (UIDType)
			{
				case UTID.EEG:
					return (LeadSet & ProcessingLeadSet.EEG) == ProcessingLeadSet.EEG;
				case UTID.BIO:
					return (LeadSet & ProcessingLeadSet.BIO) == ProcessingLeadSet.BIO;
				default:
					return LeadSet == ProcessingLeadSet.ANY;
			}
		}


		static public bool BelongsProcessingLeadSet(ProcessingLeadSet LeadSet, UID uid)
		{
			// Resolves the type through the table. Unlisted UIDs have type NOP and so pass only
			// for ProcessingLeadSet.ANY.
			return BelongsProcessingLeadSet(LeadSet, GetType(uid));
		}

		public enum UIDOrderType
		{
			/// <summary>
			/// All types count alike: by number only.
			/// </summary>
			OrderTotalyEqualized,
		}
		/// <summary>
		/// Orders by the UID number alone, as OrderTotalyEqualized asks.
		/// </summary>
		static public int Compare(UID uid1, UID uid2, UIDOrderType OrderType)
		{
			// OrderType is not read; the result is the plain CompareTo of the two numeric values,
			// negative, zero or positive.
			return ((int)uid1).CompareTo((int)uid2);
		}
		/// <summary>
		/// Функция сравнивает два UID следующим образом: UID разных типов сравниваются по их типу UTID,
		/// UID одного типа сравниваются по их номерам.
		/// Функция призвана сравнить UID для использования в функциях сортировки.
		/// </summary>
		/// <param name="uid1">Первый UID для сравнения.</param>
		/// <param name="uid2">Второй UID для сравнения.</param>
		/// <returns>1 — первый UID считается больше, чем второй.</returns>
		static public int Compare(UID uid1, UID uid2)
		{
			UTID uid1t, uid2t;
			// Orders first by the numeric UTID of each lead's type, then by UID number within a
			// type, returning only -1, 0 or 1. Example: Fp1 and F3 share type EEG, so they are
			// ordered by their UID numbers. Unlisted UIDs compare with the NOP entry's type.
			uid1t = GetType(uid1);
			uid2t = GetType(uid2);

			if (uid1t > uid2t)
				return 1;
			else if (uid1t < uid2t)
				return -1;
			else
			{
				if (uid1 > uid2)
					return 1;
				else if (uid1 < uid2)
					return -1;
				else
					return 0;
			}
		}
		/// <summary>
		/// Return Type of Montage by comparing one emitter with its reference.
		/// Monopolar if an EEG lead has a referent.
		/// Bipolar if an EEG lead has an EEG lead as reference.
		/// Exclusive if a non-EEG emitter has no reference.
		/// Unknown else.
		/// </summary>
		static public LeadJointType GetJointType(UID uid, UID ref_uid)
		{
			LeadJointType retval = LeadJointType.Unknown;
			// Only emitters get a joint type. For any other uid, including referents and service
			// leads, the result stays Unknown.
			if (IsEmitter(uid))
			{
				UTID ref_type = UIDDefaultsEx.GetType(ref_uid);
				switch (UIDDefaultsEx.GetType(uid))
				{
					case UTID.EEG:
						// For an EEG lead, a referent of REF type (Fp1 against A1) gives Monopolar
						// and an EEG referent (Fp1 against F3) gives Bipolar. Anything else, such
						// as a BIO or NOREF referent, falls through to Unknown.
						if (ref_type == UTID.REF)
							return LeadJointType.Monopolar;
						else if (ref_type == UTID.EEG)
							return LeadJointType.Bipolar;
						break;
					default:
						// Other emitter types are Exclusive only with UID.NOREF. BIO1 against
						// NOREF is Exclusive, while BIO1 against A1 is Unknown.
						if (ref_uid == UID.NOREF)
							return LeadJointType.Exclusive;
						break;
				}

			}
			return retval;
		}
		/// <summary>
		/// скомпоновать список, удовлетворяющий определённым условиям
		/// </summary>
		/// <param name="type">тип, UTID.ANY - по умолчанию - выбираются все типы, UTID.EMI - выбираются все источники (EEG+REO+BIO+MIO)
		///	в выходной список попадут UIDDescription вида {UID, тип, полное имя UID, внутреннее имя}</param>
		/// <param name="list">список List</param>
		static public void GetList(UTID type, ref List<UIDDescriptionEx> list)
		{
			// The caller's list is cleared first, so it must be non-null and its previous contents
			// are lost. With ANY, every entry is added in table order, including NOP, SEP and
			// service entries.
			list.Clear();
			if (type == UTID.ANY)
			{
				for (int i = 0; i < uidlist.Length; i++)
					list.Add(uidlist[i]);
			}
			else
				if (type == UTID.EMI) // тип EMI - сигнализирует, чтобы список выбрал все эмиттеры
			{
				// EMI is not matched as a type; instead it selects each entry whose type passes
				// IsEmitter.
				for (int i = 0; i < uidlist.Length; i++)
					if (IsEmitter(uidlist[i].Type))
						list.Add(uidlist[i]);
			}
			else // все остальные типы
			{
				// Any other type is tested for equality, not as a bit mask. A combined UTID value
				// selects only entries whose type is exactly that value.
				for (int i = 0; i < uidlist.Length; i++)
					if (uidlist[i].Type == type)
						list.Add(uidlist[i]);
			}
		}
		/// <summary>
		/// Отсортировать список по порядку отображения
		/// </summary>
		/// <param name="list">список List</param>
		static public void SortList(ref List<UIDDescriptionEx> list)
		{
			// In-place exchange sort, ascending by Order and quadratic in list size. It is not
			// stable: entries with equal Order, such as the many service and BIO entries with
			// Order 0, may change relative position. Example: [Fp2 (102), Fp1 (100), Fpz (101)]
			// becomes [Fp1, Fpz, Fp2] after two swaps.
			for (int i = 0; i < list.Count; i++)
			{
				for (int j = i + 1; j < list.Count; j++)
				{
					if (list[i].Order > list[j].Order)
					{
						UIDDescriptionEx uid = list[i];
						list[i] = list[j];
						list[j] = uid;
					}
				}
			}
		}
	}
	/*******************************************************************/
}
