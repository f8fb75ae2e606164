/*
 * Wraps the WiX bootstrapper engine's string, numeric and version variables behind typed bundle
 * properties. Getters read a variable and fall back to null, false or a default, and setters write
 * it back. Apart from the Packages dictionary, the engine's variable store is the only state.
 * Booleans are written as the numbers 1 or 0, but they can also be read from strings that the
 * engine evaluates as conditions. The install-folder properties go through a reserved variable
 * that holds the real variable's name. Helper types in the same file supply a shared progress
 * lock, path normalization and a name attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Log = Intel.Log;
using CommandSettings = Intel.Deployment.Bootstrapper.CommandSettings;
using wix = Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace Intel.Deployment.Bootstrapper
{
	public class BundleInfo
	{
		/// <summary>
		/// A null engine throws here at once, so the other members use Engine without checking it.
		/// The enum variables are written before Packages is created.
		/// </summary>
		public BundleInfo( wix::Engine engine )
		{
			if( engine != null ) {
				Engine = engine;
			} else {
				throw new NullReferenceException( "The engine cannot be null." );
			}

			AssignEnumValuesToVariables();

			Packages = new ObservableDictionary<string, Package>();
		}


		/// <summary>
		/// Assigned only in the constructor; every getter and setter reads and writes through it.
		/// </summary>
		private wix::Engine  Engine;

		public string  Name		{
			get { return GetStringOrNull( VariableNames.Name ); }
			set { SetString( VariableNames.Name, value ); }
		}

		public string  Tag		{
			get { return GetStringOrNull( VariableNames.Tag ); }
		}

		public bool  IsElevated		{
			get { return GetBoolean( VariableNames.IsElevated ); }
		}

		public bool  IsAlreadyInstalled		{
			get { return GetBoolean( VariableNames.IsAlreadyInstalled ); }
		}

		public Version  Version		{
			get { return GetVersionOrNull( VariableNames.Version ); }
		}

		/// <summary>
		/// The setter writes a version variable, but the getter tries a string variable of the same
		/// name first.
		/// </summary>
		public Version  InstalledVersion		{
			get { return GetVersionOrNull( VariableNames.InstalledVersion ); }
			set { SetVersion( VariableNames.InstalledVersion, value ); }
		}

		public bool  IsDowngrade		{
			get { return GetBoolean( VariableNames.IsDowngrade ); }
			set { SetBoolean( VariableNames.IsDowngrade, value ); }
		}

		public bool  DowngradesForbidden		{
			get { return GetBoolean( VariableNames.DowngradesForbidden ); }
			set { SetBoolean( VariableNames.DowngradesForbidden, value ); }
		}

		public bool  RestartConflict		{
			get { return GetBoolean( VariableNames.RestartConflict ); }
			set { SetBoolean( VariableNames.RestartConflict, value ); }
		}

		public Version  IIFVersion		{
			get { return GetVersionOrNull( VariableNames.IIFVersion ); }
		}

		/// <summary>
		/// With no variable set, the value is true only when a launch exe id exists, the action is
		/// Install and the display is Full. An explicit variable overrides this either way.
		/// </summary>
		public bool  LaunchApplication		{
			get {
				// The fallback is computed on every read, even when the variable exists, because
				// it is passed as an argument.
				return GetBoolean(
					VariableNames.LaunchApplication,
					(LaunchApplicationExeId != null) && (CommandSettings.Current.Action == IIFAction.Install) && (CommandSettings.Current.Display == wix::Display.Full)
				);
			}
			set { SetBoolean( VariableNames.LaunchApplication, value ); }
		}

		public string  LaunchApplicationExeId		{
			get { return GetStringOrNull( VariableNames.LaunchApplicationExeId ); }
			set { SetString( VariableNames.LaunchApplicationExeId, value ); }
		}

		public string  LaunchApplicationArgs		{
			get { return GetStringOrNull( VariableNames.LaunchApplicationArgs ); }
			set { SetString( VariableNames.LaunchApplicationArgs, value ); }
		}

		/// <summary>
		/// Until it is set itself, this follows whatever LaunchApplication currently yields.
		/// </summary>
		public bool  LaunchApplicationUIEnabled		{
			get { return GetBoolean( VariableNames.LaunchApplicationUIEnabled, LaunchApplication ); }
			set { SetBoolean( VariableNames.LaunchApplicationUIEnabled, value ); }
		}

		public string  ProviderKey		{
			get { return GetStringOrNull( VariableNames.ProviderKey ); }
		}

		public string  LogFile		{
			get { return GetStringOrNull( VariableNames.LogFile ); }
		}

		/// <summary>
		/// The reserved variable names the variable that actually stores the folder. Its value is
		/// formatted by the engine and then normalized by MsiHelper.FormatPath. A value that is not
		/// yet normalized is written back from inside the getter, so later reads skip the rewrite.
		/// </summary>
		public string  InstallFolder		{		//IIFReserved
			get {
				string  path = GetFormattedStringOrNull_IIFReserved( VariableNames.Reserved_InstallFolder );
				if( path != null && !MsiHelper.IsPathMsiFormatted( path ) ) {
					path = MsiHelper.FormatPath( path );
					SetString_IIFReserved( VariableNames.Reserved_InstallFolder, path );
				}
				return path;
			}
			// A null value makes Path.GetFullPath throw, and a relative path resolves against the
			// current directory before it is stored.
			set { SetString_IIFReserved( VariableNames.Reserved_InstallFolder, MsiHelper.FormatPath( value ) ); }
		}

		/// <summary>
		/// Uses the same indirection, formatting and write-back as InstallFolder, on its own
		/// reserved variable.
		/// </summary>
		public string  DefaultInstallFolder		{		//IIFReserved
			get {
				string  path = GetFormattedStringOrNull_IIFReserved( VariableNames.Reserved_DefaultInstallFolder );
				if( path != null && !MsiHelper.IsPathMsiFormatted( path ) ) {
					path = MsiHelper.FormatPath( path );
					SetString_IIFReserved( VariableNames.Reserved_DefaultInstallFolder, path );
				}
				return path;
			}
			set { SetString_IIFReserved( VariableNames.Reserved_DefaultInstallFolder, MsiHelper.FormatPath( value ) ); }
		}

		private const string DefaultResourceId_ProductName = "ProductName";
		/// <summary>
		/// An unset variable falls back to the constant just above; License and Readme follow the
		/// same pattern.
		/// </summary>
		public string  ResourceId_ProductName		{
			get { return GetStringOrNull( VariableNames.ResourceString_ProductName ) ?? DefaultResourceId_ProductName; }
			set { SetString( VariableNames.ResourceString_ProductName, value ); }
		}

		private const string DefaultResourceId_License = "license.txt";
		public string  ResourceId_License		{
			get { return GetStringOrNull( VariableNames.ResourceString_License ) ?? DefaultResourceId_License; }
			set { SetString( VariableNames.ResourceString_License, value ); }
		}

		private const string DefaultResourceId_Readme = "readme.txt";
		public string  ResourceId_Readme		{
			get { return GetStringOrNull( VariableNames.ResourceString_Readme ) ?? DefaultResourceId_Readme; }
			set { SetString( VariableNames.ResourceString_Readme, value ); }
		}

		/// <summary>
		/// The three action switches default to true when unset, while the CommonUI switches below
		/// default to false.
		/// </summary>
		public bool  CommonUI_SelectAction_Modify		{
			get { return GetBoolean( VariableNames.CommonUI_SelectAction_Modify, true ); }
			set { SetBoolean( VariableNames.CommonUI_SelectAction_Modify, value ); }
		}

		public bool  CommonUI_SelectAction_Repair		{
			get { return GetBoolean( VariableNames.CommonUI_SelectAction_Repair, true ); }
			set { SetBoolean( VariableNames.CommonUI_SelectAction_Repair, value ); }
		}

		public bool  CommonUI_SelectAction_Uninstall		{
			get { return GetBoolean( VariableNames.CommonUI_SelectAction_Uninstall, true ); }
			set { SetBoolean( VariableNames.CommonUI_SelectAction_Uninstall, value ); }
		}

		public bool  CommonUI_License		{
			get { return GetBoolean( VariableNames.CommonUI_License ); }
			set { SetBoolean( VariableNames.CommonUI_License, value ); }
		}

		public bool  CommonUI_Readme		{
			get { return GetBoolean( VariableNames.CommonUI_Readme ); }
			set { SetBoolean( VariableNames.CommonUI_Readme, value ); }
		}

		public bool  CommonUI_Destination		{
			get { return GetBoolean( VariableNames.CommonUI_Destination ); }
			set { SetBoolean( VariableNames.CommonUI_Destination, value ); }
		}

		public bool  CommonUI_FeatureTree		{
			get { return GetBoolean( VariableNames.CommonUI_FeatureTree ); }
			set { SetBoolean( VariableNames.CommonUI_FeatureTree, value ); }
		}
		
		/// <summary>
		/// The constructor sets this to an empty dictionary; this class never fills it.
		/// </summary>
		public ObservableDictionary<string, Package>  Packages		{
			get; set;
		}


		/// <summary>
		/// A null or empty name, an unknown variable and any exception from the engine all give
		/// null, so callers cannot tell a missing variable from a failed read.
		/// </summary>
		public string  GetStringOrNull( string variableName )
		{
			try {
				if(  !string.IsNullOrEmpty( variableName )  &&  Engine.StringVariables.Contains( variableName )  ) {
					return Engine.StringVariables[variableName];
				}
			} catch { }
			return null;
		}

		/// <summary>
		/// The value comes from FormatString applied to the name in brackets. Existence is checked
		/// only among string variables, so a numeric or version variable gives null here.
		/// </summary>
		public string  GetFormattedStringOrNull( string variableName )
		{
			try {
				if(  !string.IsNullOrEmpty( variableName )  &&  Engine.StringVariables.Contains( variableName )  ) {
					return Engine.FormatString( "[" + variableName + "]" );
				}
			} catch { }
			return null;
		}
		
		/// <summary>
		/// A string variable wins and is parsed with new Version, which needs two to four numeric
		/// parts, for example 1.2.3. If parsing throws, the version variable of the same name is
		/// tried next.
		/// </summary>
		public Version  GetVersionOrNull( string variableName )
		{
			if( !string.IsNullOrEmpty( variableName ) ) {
				try {
					if(  Engine.StringVariables.Contains( variableName )  ) {
						return new Version( Engine.StringVariables[variableName] );
					}
				} catch { }
				try {
					if(  Engine.VersionVariables.Contains( variableName )  ) {
						return Engine.VersionVariables[variableName];
					}
				} catch { }
			}
			return null;
		}

		/// <summary>
		/// Like the string lookup, it turns empty names, missing variables and engine exceptions
		/// into null.
		/// </summary>
		public long?  GetNumberOrNull( string variableName )
		{
			try {
				if(  !string.IsNullOrEmpty( variableName )  &&  Engine.NumericVariables.Contains( variableName )  ) {
					return Engine.NumericVariables[variableName];
				}
			} catch { }
			return null;
		}

		public bool  GetBoolean( string variableName )
		{
			return GetBoolean( variableName, false );
		}
		/// <summary>
		/// A variable that is missing or unreadable gives defaultValue; the one-argument overload
		/// uses false.
		/// </summary>
		public bool  GetBoolean( string variableName, bool defaultValue )
		{
			return  GetBooleanOrNull( variableName )  ??  defaultValue;
		}


		/// <summary>
		/// A numeric variable wins, and any nonzero number is true, for example 2 or -1. Otherwise
		/// a string value is not parsed as text but evaluated by the engine as a condition. With
		/// neither variable, the result is null.
		/// </summary>
		public bool?  GetBooleanOrNull( string variableName )
		{
			long?  number = null;
			string formattedString = null;
			if( (number=GetNumberOrNull(variableName)) != null ) {
				return ( number != 0 ) || ( number == null );
			} else if( (formattedString=GetStringOrNull(variableName)) != null ) {
				return Engine.EvaluateCondition( formattedString );
			}
			return null;
		}


		/// <summary>
		/// Empty entries are kept: "a;;b" gives three items, and an empty string gives one empty
		/// item.
		/// </summary>
		public string[]  GetStringArrayOrNull( string variableName, char separator=';' )
		{
			string variableString = GetStringOrNull( variableName );
			if( variableString != null ) {
				return variableString.Split( separator );
			}
			return null;
		}

		/// <summary>
		/// Never returns null; a missing variable gives an empty array.
		/// </summary>
		public string[]  GetStringArrayOrEmpty( string variableName, char separator=';' )
		{
			return  GetStringArrayOrNull( variableName, separator )  ??  new string[]{};
		}

		/// <summary>
		/// The limit is tried in order: the named limit variable, then the list name plus _Limit,
		/// then the argument, and finally 101. A null limit name is simply passed over, because
		/// GetNumberOrNull returns null for it. Example: for list Foo with Foo_Limit set to 5, the
		/// limit is 5.
		/// </summary>
		public long  GetIndexedListLimit( string listVariableName, string listLimitVariableName=null, long? defaultLimit=null )
		{
			return GetNumberOrNull(listLimitVariableName) ?? GetNumberOrNull(listVariableName+"_Limit") ?? defaultLimit ?? 101;
		}

		/// <summary>
		/// Collects the base variable first, then Foo_0 up to Foo_{limit-1}, skipping gaps.
		/// Example: with Foo, Foo_0 and Foo_2 present and the default limit 101, it returns three
		/// values in that order.
		/// </summary>
		public List<string>  GetStringIndexedList( string variableName, string limitVariableName=null, long? defaultLimit=null )
		{
			List<string> values = new List<string>();

			if(  Engine.StringVariables.Contains(variableName)  ) {
				values.Add( Engine.StringVariables[variableName] );
			}

			long limitNumber = GetIndexedListLimit( variableName, limitVariableName, defaultLimit );
			for(  long c=0;  c<limitNumber;  c++  ) {
				string variableNumberedName = variableName + "_" + c;
				if(  Engine.StringVariables.Contains(variableNumberedName)  ) {
					values.Add( Engine.StringVariables[variableNumberedName] );
				}
			}

			return values;
		}

		/// <summary>
		/// Runs the same scan as GetStringIndexedList, but keys each value by its full variable
		/// name, such as Foo_3. Each name occurs once per scan, so Add meets no duplicate keys.
		/// </summary>
		public Dictionary<string, string>  GetStringIndexedDictionary( string variableName, string limitVariableName=null, long? defaultLimit=null )
		{
			Dictionary<string, string> values = new Dictionary<string, string>();

			if(  Engine.StringVariables.Contains(variableName)  ) {
				values.Add( variableName, Engine.StringVariables[variableName] );
			}

			long limitNumber = GetIndexedListLimit( variableName, limitVariableName, defaultLimit );
			for(  long c=0;  c<limitNumber;  c++  ) {
				string variableNumberedName = variableName + "_" + c;
				if(  Engine.StringVariables.Contains(variableNumberedName)  ) {
					values.Add( 
						variableNumberedName,
						Engine.StringVariables[variableNumberedName]
					);
				}
			}

			return values;
		}

		/// <summary>
		/// A null or empty name is silently ignored, just as in SetVersion and SetNumber.
		/// </summary>
		public void  SetString( string variableName, string value )
		{
			if( !string.IsNullOrEmpty( variableName ) ) {
				Engine.StringVariables[variableName] = value;
			}
		}

		public void  SetVersion( string variableName, Version value )
		{
			if( !string.IsNullOrEmpty( variableName ) ) {
				Engine.VersionVariables[variableName] = value;
			}
		}

		public void  SetNumber( string variableName, long value )
		{
			if( !string.IsNullOrEmpty( variableName ) ) {
				Engine.NumericVariables[variableName] = value;
			}
		}

		/// <summary>
		/// Stored as 1 or 0 in a numeric variable, which GetBooleanOrNull reads before any string
		/// variable of the same name.
		/// </summary>
		public void  SetBoolean( string variableName, bool value )
		{
			SetNumber( variableName, value ? 1 : 0 );
		}

		/// <summary>
		/// Two-step lookup: the reserved variable holds a variable name, and that variable's value
		/// is returned. A missing reserved variable is logged and gives null; a missing target
		/// gives null without logging.
		/// </summary>
		private string  GetStringOrNull_IIFReserved( string reservedVariableName )
		{
			string variableName = GetStringOrNull( reservedVariableName );
			if( variableName != null ) {
				return GetStringOrNull( variableName );
			}
			Log.WriteException( "The IIFReserved variable was not found: '{0}'", reservedVariableName );
			return null;
		}

		/// <summary>
		/// Same two-step lookup, but the target value is formatted by the engine; both
		/// install-folder getters read through it.
		/// </summary>
		private string  GetFormattedStringOrNull_IIFReserved( string reservedVariableName )
		{
			string variableName = GetStringOrNull( reservedVariableName );
			if( variableName != null ) {
				return GetFormattedStringOrNull( variableName );
			}
			Log.WriteException( "The IIFReserved variable was not found: '{0}'", reservedVariableName );
			return null;
		}
		
		/// <summary>
		/// Writes through the same indirection; if the reserved variable is missing, the value is
		/// dropped after logging.
		/// </summary>
		private void  SetString_IIFReserved( string reservedVariableName, string value )
		{
			string variableName = GetStringOrNull( reservedVariableName );
			if( variableName != null ) {
				SetString( variableName, value );
			} else {
				Log.WriteException( "The IIFReserved variable was not found: '{0}'", reservedVariableName );
			}
		}

		private void  AssignEnumValuesToVariables()
		{
			AssignEnumValuesToVariables<IIFAction>();
			AssignEnumValuesToVariables<wix::Display>();
			AssignEnumValuesToVariables<wix::Restart>();
			AssignEnumValuesToVariables<wix::ResumeType>();
		}

		/// <summary>
		/// Each enum member becomes a numeric variable named type_member with its underlying value.
		/// For example, Display's Full becomes Display_Full, which makes these values usable by
		/// name in conditions that the engine evaluates.
		/// </summary>
		private void  AssignEnumValuesToVariables<T>()
		{
			Type enumType = typeof( T );
			foreach(  T  enumValue  in  Enum.GetValues(enumType).Cast<T>()  ) {
				SetNumber(  string.Format( "{0}_{1}", enumType.Name, enumValue ),  Convert.ToInt64(enumValue)  );
			}
		}

		/// <summary>
		/// The WixBundle names are built-in variables of the WiX engine; the others are read with
		/// defaults when they are absent.
		/// </summary>
		public static class  VariableNames
		{
			public const string  Name						= "WixBundleName";
			public const string  Tag						= "WixBundleTag";
			public const string  IsElevated					= "WixBundleElevated";
			public const string  IsAlreadyInstalled			= "WixBundleInstalled";
			public const string  Version					= "WixBundleVersion";
			public const string  ProviderKey				= "WixBundleProviderKey";
			public const string  LogFile					= "WixBundleLog";

			public const string  Action						= "IIFAction";
			public const string  Display					= "IIFDisplay";
			public const string  Restart					= "IIFRestart";
			public const string  Resume						= "IIFResume";
			public const string  InstalledVersion			= "IIFInstalledVersion";
			public const string  IsDowngrade				= "IIFIsDowngrade";
			public const string  DowngradesForbidden		= "IIFDowngradesForbidden";
			public const string  RestartConflict			= "IIFRestartConflict";
			public const string  LaunchApplication			= "IIFLaunchApplication";
			public const string  LaunchApplicationExeId		= "IIFLaunchApplicationExeId";
			public const string  LaunchApplicationArgs		= "IIFLaunchApplicationArgs";
			public const string  LaunchApplicationUIEnabled	= "IIFLaunchApplicationUIEnabled";
			public const string  IIFVersion					= "IIF_InstallerVersion";
			
			public const string  ResourceStringPrefix		= "ResourceString_";
			public const string  ResourceString_ProductName	= "ResourceString_ProductName";
			public const string  ResourceString_License		= "ResourceString_License";
			public const string  ResourceString_Readme		= "ResourceString_Readme";

			public const string  RelatedBundlePrefix		= "IIFRelatedBundle_";

			public const string  CommonUI_License			= "IIFCommonUI_License";
			public const string  CommonUI_Readme			= "IIFCommonUI_Readme";
			public const string  CommonUI_Destination		= "IIFCommonUI_Destination";
			public const string  CommonUI_FeatureTree		= "IIFCommonUI_FeatureTree";

			public const string  CommonUI_SelectAction_Modify	  = "IIFCommonUI_SelectAction_Modify";
			public const string  CommonUI_SelectAction_Repair	  = "IIFCommonUI_SelectAction_Repair";
			public const string  CommonUI_SelectAction_Uninstall  = "IIFCommonUI_SelectAction_Uninstall";
			/// <summary>
			/// These hold the names of other variables, not paths; the IIFReserved helpers resolve
			/// them.
			/// </summary>
			public const string  Reserved_InstallFolder		= "IIFReservedVarName_InstallFolder";
			public const string  Reserved_DefaultInstallFolder	= "IIFReservedVarName_DefaultInstallFolder";
        }
		
		/// <summary>
		/// Builds IIFCommonUI_FeatureTree_&lt;package&gt;, adding _&lt;feature&gt; when the feature
		/// id is not blank, and splits the value on semicolons. Example: package P with feature F
		/// reads IIFCommonUI_FeatureTree_P_F.
		/// </summary>
		public string[] GetFeatureTreeInfo(string packageId,string featureId=null) 
		{
			string commonUIFeaturesSelected = VariableNames.CommonUI_FeatureTree+"_"+packageId;
			if (!string.IsNullOrWhiteSpace(featureId)) 
			{
				commonUIFeaturesSelected = commonUIFeaturesSelected + "_"+featureId;
			}
			 return GetStringArrayOrNull( commonUIFeaturesSelected );
			
		}

	}
	
	
	//The reason for an extension instead of just a class is to have miscellaneous functionality be able to be added anywhere.
	//For example, gathering information about the bundle to display or useful functions/data that don't functionally fit in with the rest of the code.
	public static class EngineExtensions
	{
		/// <summary>
		/// There is one lock object per process, returned whatever engine is passed, even null, as
		/// DependencyObjectBase passes.
		/// </summary>
		private static readonly object  ProgressMutex = new object();
		public static object  GetProgressMutex( this wix::Engine engine )
		{
			return ProgressMutex;
		}
	}
	
	
	public static class MsiHelper
	{
		/// <summary>
		/// A path counts as formatted only if formatting leaves it unchanged under an ordinal
		/// comparison. A relative path, or one without a trailing separator, therefore does not
		/// count.
		/// </summary>
		public static bool  IsPathMsiFormatted( string path )
		{
			return String.Equals( path, FormatPath(path), StringComparison.Ordinal );
		}
		
		/// <summary>
		/// Resolves the full path, appends a separator by combining with a single space, then trims
		/// that space. C:\Dir becomes C:\Dir\, and C:\Dir\ stays as it is.
		/// </summary>
		public static string  FormatPath( string path )
		{
			return Path.Combine( Path.GetFullPath(path), " " ).Trim();
		}
	}
	
	
	/// <summary>
	/// Allowed once per class and inherited by subclasses; it carries only the Name passed to its
	/// constructor.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class, Inherited=true, AllowMultiple=false )]
	public sealed class NoInstallViewNameAttribute : Attribute
	{
		public NoInstallViewNameAttribute( string name )
		{
			Name = name;
		}


		public string  Name { get; set; }
	}
}
