/*
 * Parses command-line arguments into an options object one item at a time and then checks
 * cross-option rules. The caller advances with MoveNext and calls ParseCurrentItem, which
 * classifies the item by its switch prefix, looks the name up in the option map, stores values
 * through OptionInfo, and returns ParserState flags saying whether the following element was also
 * consumed. Parsing marks each OptionInfo as defined, missing an argument or holding an invalid
 * one. EnforceRules later reads those marks, records problems in the options' error and info
 * lists, and returns whether the rules passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace com.lanbenia.apiwrapper.cli.Parser {
	/// <summary>
	/// Current and Next throw until MoveNext has been called, so for a fresh parser the debugger
	/// display shows an exception.
	/// </summary>
	[DebuggerDisplay("Current = {Current}, Next = {Next}")]
	internal sealed class CLineParser {
		
		#region Data Members

		private CommandLineOptionsBase _options;
		private CommandLineParserSettings _settings;
		private OptionInfoMap _optionInfoMap;
		private CLineEnumerator _commandLineEnumerator;
		/// <summary>
		/// Set when an option marked OverridesRules is assigned; it makes the Required and
		/// RequiredBy rules report success while still recording their errors.
		/// </summary>
		private bool _ignoreCustomRules;
		#endregion
		
		#region Properties

		private CommandLineOptionsBase Options {
			get { return _options; }
			set { _options = value; }
		}

		private CommandLineParserSettings Settings {
			get { return _settings; }
			set { _settings = value;}
		}

		private OptionInfoMap OptionInfoMap {
			get { return _optionInfoMap; }
			set { _optionInfoMap = value; }
		}

		private CLineEnumerator CommandLineEnumerator {
			get { return _commandLineEnumerator; }
			set { _commandLineEnumerator = value; }
		}

		private bool IgnoreCustomRules {
			get { return _ignoreCustomRules; }
			set { _ignoreCustomRules = value; }
		}
		#endregion

		#region Methods and Operators
		internal string Current {
			get {
				return CommandLineEnumerator.Current;
			}
		}

		internal string Next {
			get {
				return CommandLineEnumerator.Next;
			}
		}
		
		internal bool IsLast {
			get {
				return CommandLineEnumerator.IsLast;
			}
		}

		internal bool MoveNext() {
			return CommandLineEnumerator.MoveNext();
		}

		internal bool MovePrevious() {
			return CommandLineEnumerator.MovePrevious();
		}

		internal void Reset() {
			CommandLineEnumerator.Reset();
			// Only the cursor and the override flag are reset; OptionInfo flags and the issue
			// lists on Options keep what earlier parsing put there.
			IgnoreCustomRules = false;
		}

		/// <summary>
		/// The cursor must already be on an item, so MoveNext must have been called, or Current
		/// throws. Plain arguments are not consumed here and yield NotAParameter.
		/// </summary>
		internal ParserState ParseCurrentItem() {
			if (GetItemKind(Current) == ItemKind.Parameter)
				return ProcessParameter(Current);
			return ParserState.NotAParameter;
		}
		private ParserState ProcessParameter(string currentParameter) {
			string currentParameterArgument;

			// Turns the raw item into a bare option name and an optional inline value, e.g.
			// "--out=a.txt" with long switch "--" gives "out" and "a.txt".
			SplitParameter(ref currentParameter, out currentParameterArgument);

			// The map yields null for names it does not know, which leads to the unknown-option
			// branch below.
			OptionInfo optionInfo = OptionInfoMap[currentParameter];
            if (optionInfo != null) {
				Assert.OptionArrayAttributeIsNotBoundToScalar(optionInfo);
				optionInfo.IsDefined = true;
				// "--out=" leaves an empty value, which SplitParameter turns into null, so the
				// item is handled as if no inline value were given and the next element is tried.
				if (!string.IsNullOrEmpty(currentParameterArgument))
					return ProcessTwoPartParameter(optionInfo, currentParameterArgument);
				else
					return ProcessOnePartParameter(optionInfo);
			}	
			// A temporary OptionInfo only carries the unknown name into the error list; the error
			// is recorded even when unknown commands are ignored.
			var parsingIssue = new OptionInfo(Options, currentParameter);
			AddParsingError(parsingIssue, ParsingIssueType.Unknown);
			if (!Settings.IgnoreUnknownCommands)
				return ParserState.Failure;
			return ParserState.MoveOnNextElement;
		}

		private void SplitParameter(ref string currentParameter, out string currentParameterArgument) {
			string[] parameterAndArgument = GetParameterAndArgument(currentParameter, '=');
			if (parameterAndArgument.Length == 2 && !string.IsNullOrEmpty(parameterAndArgument[1]))
				currentParameterArgument = parameterAndArgument[1];
			else
				currentParameterArgument = null;
			
			currentParameter = parameterAndArgument[0];
		}

		private string[] GetParameterAndArgument(string currentParameter, char separator) {
			string itemSwitch = GetItemSwitch(currentParameter);
			// Split is limited to two parts, so only the first '=' separates name from value:
			// "--define=a=b" gives "define" and "a=b". GetItemSwitch returns null for items
			// without a switch, so this is only called for items GetItemKind classed as
			// parameters.
			return currentParameter.Substring(itemSwitch.Length).Split(new[] { separator }, 2);
		}

		private ParserState ProcessTwoPartParameter(OptionInfo option, string parameterArgument) {
			//First, we probe for an argument on the same element
			if (!option.IsBoolean) {
				bool valueAssigned = false;
				if (!option.IsArray) {
					valueAssigned = option.SetValue(parameterArgument);
					ProcessAssignableOption(option, valueAssigned);
					// The value sits in the same element, so the caller need not skip the next one
					// and moveNext is false.
					return GetParserState(valueAssigned, false);
				}
				Assert.OptionAttributeIsArrayCompatible(option);
				// The following argument elements are consumed and the inline value is put in
				// front, so "--files=a b c" yields a, b, c.
				IList<string> arrayArguments = ParseNextArguments();
				arrayArguments.Insert(0, parameterArgument);
				valueAssigned = option.SetArrayValue(arrayArguments);
				ProcessAssignableOption(option, valueAssigned);
				return GetParserState(valueAssigned, false);
			}
			return ParserState.Failure;
		}

		private ParserState ProcessOnePartParameter(OptionInfo option) {
			if (!option.IsBoolean) {
				// Next is null on the last element and GetItemKind treats null as Neither, so a
				// value-taking option at the end of the line falls into the missing-argument
				// branch.
				if (GetItemKind(Next) == ItemKind.Argument && !IsLast) {
					//Next item is an argument...
					bool valueAssigned = false;
					if (!option.IsArray) {
						valueAssigned = option.SetValue(Next);
						ProcessAssignableOption(option, valueAssigned);
						// Success plus MoveOnNextElement tells the caller the value element was
						// used and must be skipped.
						return GetParserState(valueAssigned, true);
					}
					Assert.OptionAttributeIsArrayCompatible(option);
					// ParseNextArguments already leaves the cursor on the last value taken, so no
					// extra move is requested.
					IList<string> arrayArguments = ParseNextArguments();
					valueAssigned = option.SetArrayValue(arrayArguments);
					ProcessAssignableOption(option, valueAssigned);
					return GetParserState(valueAssigned,false);
				}
				else {
                    // The rule checks read IsMissingArgument later to leave this option out of
                    // them.
                    option.IsMissingArgument = true;
					AddParsingError(option, ParsingIssueType.MissingArgument);
					return ParserState.Failure;
				}
			}
            else {
				// Boolean options take no value element; their presence alone sets them to true.
				bool valueAssigned = option.SetBooleanValue(true);
				ProcessAssignableOption(option, valueAssigned);
				return GetParserState(valueAssigned, false);
			}

		}

		/// <summary>
		/// Shared by every value-assigning path: a rejected value marks the option invalid and
		/// records an error, while an accepted value on an option with OverridesRules turns on
		/// IgnoreCustomRules for the rest of this parse.
		/// </summary>
		private void ProcessAssignableOption(OptionInfo option, bool valueAssigned) {
			if (!valueAssigned) {
				option.HasInvalidArgument = true;
				AddParsingError(option, ParsingIssueType.InvalidArgument);
			}
			else if (option.OverridesRules) {
				IgnoreCustomRules = true;
			}
		}

		/// <summary>
		/// ParserState is combined as flags; failure never carries MoveOnNextElement.
		/// </summary>
		private ParserState GetParserState(bool valueAssigned, bool moveNext) {
			if (valueAssigned) {
				if (moveNext) {
					return ParserState.Success | ParserState.MoveOnNextElement;
				}
				return ParserState.Success;
			}
			
			return ParserState.Failure;
		}
		
		/// <summary>
		/// Collects consecutive argument elements after the cursor, stops at the first parameter,
		/// invalid item or end, then steps back one so the cursor rests on the last value taken.
		/// Example: ["-f","a","b","-v"] with the cursor on "-f" moves to "a", "b", then "-v" breaks
		/// the loop and MovePrevious returns to "b", so the caller's next MoveNext lands on "-v".
		/// </summary>
		private IList<string> ParseNextArguments() {
			var argsList = new List<string>();
			while (MoveNext()) {
				if (GetItemKind(Current) != ItemKind.Argument)
					break;
				argsList.Add(Current);
			}
			// At least one MoveNext from the option's own position has happened, so Index is at
			// least 1 and MovePrevious does not reach its Index <= 0 guard.
			if (!MovePrevious())
				throw new ParseException("Move Previous failed.");
			return argsList;
		}
		
		/// <summary>
		/// A null or empty item or a bare switch is Neither; an item beginning with either switch
		/// is a Parameter; everything else is an Argument value.
		/// </summary>
		private ItemKind GetItemKind(string currentItem) {
			if (ItemIsInvalid(currentItem))
                return ItemKind.Neither;
			
			if (ItemHasLongSwitch(currentItem))
				return ItemKind.Parameter;
			
			if (ItemHasShortSwitch(currentItem))
				return ItemKind.Parameter;

			return ItemKind.Argument;
		}
		
		private string GetItemSwitch(string currentItem) {
			string result = null;
			// The long switch is tested first, so if the long switch begins with the short one,
			// the longer prefix is the one stripped.
			if (ItemHasLongSwitch(currentItem))
				result = Options.LongSwitch;
			else if (ItemHasShortSwitch(currentItem))
				result = Options.ShortSwitch;
			return result;
		}

		private bool ItemIsInvalid(string currentItem) {
			return (String.IsNullOrEmpty(currentItem))
				|| currentItem.Equals(Options.ShortSwitch)
				|| currentItem.Equals(Options.LongSwitch);
		}
		
		private bool ItemHasLongSwitch(string currentItem) {
			// The item must be strictly longer than the switch, so the switch on its own is not
			// treated as a prefixed name.
			return (currentItem.Length > Options.LongSwitch.Length) 
				&& (currentItem.Substring(0, Options.LongSwitch.Length).Equals(Options.LongSwitch));
		}
		
		private bool ItemHasShortSwitch(string currentItem) {
			return (currentItem.Length > Options.ShortSwitch.Length)
				&& (currentItem.Substring(0, Options.ShortSwitch.Length).Equals(Options.ShortSwitch));
		}
		#endregion

		#region Rules
		/// <summary>
		/// The first three rules are joined with &amp;&amp;, so a mutual-exclusion failure skips
		/// the inclusion and required checks and their errors. The rest use &amp;, so they always
		/// run and add their errors. Order matters: the exclusion and inclusion passes clear
		/// IsRequired and RequiredBy on undefined group members before the required checks read
		/// them. The incompatible-argument pass sets HasIncompatibleArgument before RequiredBy and
		/// the path check read it.
		/// </summary>
		internal bool EnforceRules() {
			return (EnforceMutuallyExclusiveRule()
				&& EnforceMutuallyInclusiveRule()
				&& EnforceRequiredRule())
				& EnforceIncompatibleArgumentRules()
				& EnforceRequiredByRule()
				& EnforceOptionalByRule()
				& EnforceValidFilePathRule();
		}

		/// <summary>
		/// Adds an informational entry for each undefined, non-required option whose OptionalBy
		/// reference resolves as present and points to a defined or boolean option with a usable
		/// argument. It returns true in every case, so it never makes EnforceRules fail.
		/// </summary>
		private bool EnforceOptionalByRule() {
			OptionInfo refOptionInfo;
			foreach (var optionInfo in OptionInfoMap.NameOptionInfoMap.Values) {
				if (optionInfo.HasOptionalBy && (optionInfo.OptionalBy.Length > 0)) {
					try {
						bool isReferencedOptionPresent = GetReferencedOptionInfo(optionInfo.OptionalBy, out refOptionInfo);
						if (isReferencedOptionPresent && !optionInfo.IsRequired && !optionInfo.IsDefined) {
							if (refOptionInfo.IsDefined || refOptionInfo.IsBoolean) {
								if (!refOptionInfo.IsMissingArgument && !refOptionInfo.HasInvalidArgument) {
									AddParsingInfo(optionInfo, ParsingIssueType.OptionalBy);
								}
							}
						}

					}
					catch (Exception ex) {
						// Any failure while resolving the reference, such as a type mismatch or an
						// unknown name, is rethrown as ParseException naming the option being
						// checked.
						throw new ParseException(
							$"OptionAttribute '{optionInfo.LongName}' has an OptionalBy argument with invalid elements.",
							ex);
					}
				}

			}

			return true;
		}
		/// <summary>
		/// Records an error for each undefined, non-required option whose RequiredBy reference
		/// resolves as present and points to a defined or boolean option with a valid, compatible
		/// argument, unless IsReqByOptByCompatible excuses it through the option's own OptionalBy
		/// reference.
		/// </summary>
		private bool EnforceRequiredByRule() {
			bool allRBRulesMet = true;
			OptionInfo refOptionInfo;
			
			foreach (var optionInfo in OptionInfoMap.NameOptionInfoMap.Values) {
				if (optionInfo.HasRequiredBy && (optionInfo.RequiredBy.Length > 0)) {
					try {
						bool isReferencedOptionPresent = GetReferencedOptionInfo(optionInfo.RequiredBy, out refOptionInfo);
						if (isReferencedOptionPresent && !optionInfo.IsRequired && !optionInfo.IsDefined) {
							if (refOptionInfo.IsDefined || refOptionInfo.IsBoolean) {
								if (!refOptionInfo.IsMissingArgument && !refOptionInfo.HasInvalidArgument && 
                                    !refOptionInfo.HasIncompatibleArgument && 
									IsReqByOptByCompatible(optionInfo, refOptionInfo)) {
										AddParsingError(optionInfo, ParsingIssueType.RequiredBy);
										allRBRulesMet = false;
								}
							}
						}
					}
					catch (Exception ex) {
						throw new ParseException(
							$"OptionAttribute '{optionInfo.LongName}' has a RequiredBy argument with invalid elements.",
							ex);
					}
				}
			}
			// With IgnoreCustomRules set, the errors stay in the list but the rule still reports
			// success.
			return IgnoreCustomRules || allRBRulesMet;
		}
		
		/// <summary>
		/// Element 0 names the referenced option, optionally prefixed with '~' or '!' to invert the
		/// answer. The answer is true with no further elements, or true if one of the further
		/// values equals the member's value. Example: {"mode","fast","slow"} with member value
		/// "slow" gives true, and {"!mode","fast"} also gives true, since nothing matches and the
		/// result is inverted. Callers check IsDefined separately.
		/// </summary>
		private bool GetReferencedOptionInfo(object[] optionNamePlusArgsArray,
		                                     out OptionInfo refOptionInfo) {
             
            string refName = GetReferencedOptionName(optionNamePlusArgsArray);
			bool invertPresence = FixReferencedOptionName(ref refName);
			refOptionInfo = GetReferencedOptionInfo(refName);
  
            bool referencedOptionHasRequiredArgs = true;
            if (optionNamePlusArgsArray.Length > 1) {
				referencedOptionHasRequiredArgs = false;
				Object refValue = refOptionInfo.MemberValue;
				Type refValueType = refOptionInfo.MemberType;

				for (int i = 1; i < optionNamePlusArgsArray.Length; i++) {
					Object currValue = optionNamePlusArgsArray[i];
					var currValueType = currValue.GetType();
					// Each value must have exactly the runtime type reported by MemberType; a
					// mismatch throws ArgumentException, which the calling rule wraps in
					// ParseException.
					if (currValueType.Equals(refValueType)) {
						if (currValue.Equals(refValue))
							referencedOptionHasRequiredArgs = true;
					}
					else {
						throw new ArgumentException(
							$"Type mismatch: {refName} [{refValueType}] vs {currValue} [{currValueType}]");
					}
				}               
			}
			if (invertPresence) {
				referencedOptionHasRequiredArgs = !referencedOptionHasRequiredArgs;
			}
			return referencedOptionHasRequiredArgs;
        }
        
		private string GetReferencedOptionName(object[] optionNamePlusArgsArray) {
		    Object objectReferencedOptionName = null;
		    string referencedOptionName = null;
		 
            try {
            	// An empty array fails this index and is reported as a general Exception; a
            	// non-string first element fails the cast below.
            	objectReferencedOptionName = optionNamePlusArgsArray[0];
            } catch {
				throw new Exception("OptionAttribute's named parameter has an invalid object[] arg.");
            }
            try {
                referencedOptionName = (String)objectReferencedOptionName;
            } catch (InvalidCastException ) {
                throw new InvalidCastException("The first element must be of type System.String.");
            }
            return referencedOptionName;
		}
		
		private bool FixReferencedOptionName(ref string refName) {
            bool invertPresence = false;
			// Only one leading '~' or '!' is removed, so "!!name" keeps the second '!' in the name
			// that is looked up.
			if (refName.Length > 0) {
				if ((refName[0] == '~') || (refName[0] == '!')) {
					try {
						refName = refName.Substring(1);
					}
					catch (ArgumentOutOfRangeException) {
						throw new ArgumentOutOfRangeException(
							$"The first element references an OptionAttribute with an invalid name: {refName}");
					}
					invertPresence = true;
				}			
			}
			return invertPresence;
		}
			
		private OptionInfo GetReferencedOptionInfo(string refName) {
			OptionInfo refOptionInfo = null;
			try {
				// Only ArgumentNullException is reworded here; other lookup failures propagate to
				// the calling rule's catch, which wraps them.
				refOptionInfo = OptionInfoMap.NameOptionInfoMap[refName];
			} catch (ArgumentNullException ) {
				throw new ArgumentNullException(
					$"The first element references a non-existent OptionAttribute: {refName}");
			}
			return refOptionInfo;
		}
		
		/// <summary>
		/// Returns false, letting EnforceRequiredByRule skip its error, in one case. The option's
		/// OptionalBy reference must name a different option than the RequiredBy one and must not
		/// resolve as present. The option itself must be neither required nor given. The OptionalBy
		/// option must be defined or boolean with a usable argument.
		/// </summary>
		private bool IsReqByOptByCompatible(OptionInfo optionInfo, OptionInfo reqOptionInfo) {
			bool isReqByOptByCompatible = true;
			if (optionInfo.HasOptionalBy && (optionInfo.OptionalBy.Length > 0)) {
				OptionInfo refOptionInfo;
				bool isReferencedOptionPresent = GetReferencedOptionInfo(optionInfo.OptionalBy, out refOptionInfo);
				if ((reqOptionInfo.LongName != refOptionInfo.LongName)
					&& !isReferencedOptionPresent 
					&& !optionInfo.IsRequired && !optionInfo.IsDefined) 
				{
					if (refOptionInfo.IsDefined || refOptionInfo.IsBoolean) {
						if (!refOptionInfo.IsMissingArgument && !refOptionInfo.HasInvalidArgument) {
							isReqByOptByCompatible = false;
						}
					}
				}
			}
			return isReqByOptByCompatible;
		}
		
		private bool EnforceIncompatibleArgumentRules() {
			var allIARulesMet = true;
			// The names come from the options object, and each must exist in the map or
			// ParseException is thrown.
			IList<string> iaOptions = Options.OptionsWithIncompatibleArguments();

			if (iaOptions != null) {
				foreach (string optionName in iaOptions) {
					OptionInfo optionInfo = OptionInfoMap[optionName];
					if (optionInfo != null) {
						// Only options actually given with a valid argument are flagged;
						// HasIncompatibleArgument then keeps them out of the RequiredBy and path
						// checks.
						if (optionInfo.IsDefined 
							&& !optionInfo.IsMissingArgument 
							&& !optionInfo.HasInvalidArgument) {
								optionInfo.HasIncompatibleArgument = true;
								AddParsingError(optionInfo, ParsingIssueType.IncompatibleArgument);
								allIARulesMet = false;
						}
					}
					else {
						throw new ParseException(new ArgumentException("Invalid Member Name: " + optionName));
					}
				}
			}
			return allIARulesMet;
		}
		
		private bool EnforceRequiredRule() {
			var allRRulesMet = true;
			foreach (var optionInfo in OptionInfoMap.NameOptionInfoMap.Values) {
				if (optionInfo.IsRequired && !optionInfo.IsDefined) {
					AddParsingError(optionInfo, ParsingIssueType.Required);
					allRRulesMet = false;
				}
			}
			// As with RequiredBy, IgnoreCustomRules turns this into success but leaves the errors
			// recorded.
			return IgnoreCustomRules || allRRulesMet;
		}
		
		private bool EnforceMutuallyExclusiveRule() {
			var allMERulesMet = true;
			Dictionary<string, List<OptionInfo>> meDict = GetMutuallyExclusiveDict();
			ProcessMutuallyExclusiveDict(meDict, ref allMERulesMet);
			return allMERulesMet;
		}
		/// <summary>
		/// Groups options by the set names in MutuallyExclusiveSet, a comma-separated string
		/// trimmed per entry, so an option with "io, mode" joins both group "io" and group "mode".
		/// </summary>
		private Dictionary<string, List<OptionInfo>> GetMutuallyExclusiveDict() {
			var result = new Dictionary<string, List<OptionInfo>>();
			
			foreach (OptionInfo optionInfo in OptionInfoMap.NameOptionInfoMap.Values) {
				//\\ Populate the list for this option.
				string mutExclSet = optionInfo.MutuallyExclusiveSet;
				if (!String.IsNullOrEmpty(mutExclSet)) {
					foreach (string ruleName in mutExclSet.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
						if (!String.IsNullOrEmpty(ruleName)) {
							string trimmedRuleName = ruleName.Trim();
							if (!result.ContainsKey(trimmedRuleName)) {
								var aRuleList = new List<OptionInfo>();
								aRuleList.Add(optionInfo);
								result.Add(trimmedRuleName, aRuleList);
							}
							else {
								List<OptionInfo> ruleList = result[trimmedRuleName];
								ruleList.Add(optionInfo);
							}
						}
					}
				}
			}

			return result;
		}
		
		private void ProcessMutuallyExclusiveDict(Dictionary<string, List<OptionInfo>> meDict, ref bool allMERulesMet) {
			foreach (var ruleList in meDict.Values) {
				// A group with a single member cannot conflict and is ignored; counting stops at
				// two, which is enough to detect a conflict.
				if (ruleList.Count > 1) {
					//Count the number of args in the rulelist
					int argCount = 0;
					foreach (var optionInfo in ruleList) {
						if (optionInfo.IsDefined && !optionInfo.IsMissingArgument && !optionInfo.HasInvalidArgument)
							argCount++;
						if (argCount > 1) break;
					}
					// Once any member is given, the other members stop being required: each
					// undefined member loses IsRequired and its RequiredBy, so the later required
					// checks skip it.
					if (argCount > 0) {
						//iterate through all of the options in this rule
						foreach (var optionInfo in ruleList) {
							if (!optionInfo.IsDefined) {
								if (optionInfo.IsRequired)
									optionInfo.IsRequired = false;
								if (optionInfo.HasRequiredBy)
									optionInfo.RequiredBy = null;
							}
							// With two or more given, every defined member gets an error, even one
							// whose missing or invalid argument kept it out of the count. Example:
							// group {x, y, z} with x and y given yields errors on x and y, and z
							// only loses its required marks.
							if (argCount > 1 && optionInfo.IsDefined) {
								AddParsingError(optionInfo, ParsingIssueType.MutualExclusiveness);
								allMERulesMet = false;
							}
						}
					}
				}
			}
		}
		
		private bool EnforceMutuallyInclusiveRule() {
			var allMIRulesMet = true;
			var miDict = GetMutuallyInclusiveDict();
			ProcessMutuallyInclusiveDict(miDict, ref allMIRulesMet);
			return allMIRulesMet;
		}
		/// <summary>
		/// Built the same way as the exclusive groups, but from MutuallyInclusiveSet.
		/// </summary>
		private Dictionary<string, List<OptionInfo>> GetMutuallyInclusiveDict() {
			var result = new Dictionary<string, List<OptionInfo>>();
			
			foreach (var optionInfo in OptionInfoMap.NameOptionInfoMap.Values) {
				//\\ Populate the list for this option.
				string mutInclSet = optionInfo.MutuallyInclusiveSet;
				if (!String.IsNullOrEmpty(mutInclSet)) {
					foreach (string ruleName in mutInclSet.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
						if (!String.IsNullOrEmpty(ruleName)) {
							string trimmedRuleName = ruleName.Trim();
							if (!result.ContainsKey(trimmedRuleName)) {
								var aRuleList = new List<OptionInfo>();
								aRuleList.Add(optionInfo);
								result.Add(trimmedRuleName, aRuleList);
							}
							else {
								List<OptionInfo> ruleList = result[trimmedRuleName];
								ruleList.Add(optionInfo);
							}
						}
					}
				}
			}

			return result;
		}
		private void ProcessMutuallyInclusiveDict(Dictionary<string,List<OptionInfo>> miDict, ref bool allMIRulesMet) { 
			foreach (var ruleList in miDict.Values) {
				if (ruleList.Count > 1) {
					//Count the number of args in the rulelist 
					int argCount = 0;
					// Unlike the exclusive rule, any defined member counts, whether or not its
					// argument was valid.
					foreach (var optionInfo in ruleList) {
						if (optionInfo.IsDefined) 
							argCount++;
					}
					// A group fails only when some but not all members were given. For {a, b, c}
					// with only a given, b and c each get an error and lose their required marks;
					// with none given nothing is reported.
					if (argCount > 0 && argCount < ruleList.Count) {
						//iterate through all of the options in this rule
						foreach (var optionInfo in ruleList) {
							if (!optionInfo.IsDefined) {
								if (optionInfo.IsRequired)
									optionInfo.IsRequired = false;
								if (optionInfo.HasRequiredBy)
									optionInfo.RequiredBy = null;
								AddParsingError(optionInfo, ParsingIssueType.MutualInclusiveness);
								allMIRulesMet = false;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks only options given with a valid, compatible argument: input paths must already
		/// exist as a file or directory, and output paths must look writable. An option marked as
		/// both is checked only as input.
		/// </summary>
		private bool EnforceValidFilePathRule() {
			var allVPRulesMet = true;
            
			foreach (var optionInfo in OptionInfoMap.NameOptionInfoMap.Values) {
				if (optionInfo.IsInputPath) {
					if (optionInfo.IsDefined &&
						!optionInfo.IsMissingArgument &&
						!optionInfo.HasInvalidArgument &&
                        !optionInfo.HasIncompatibleArgument &&
						!InputPathExists(optionInfo.MemberValue)) {
                            optionInfo.HasInvalidPath = true;
                            AddParsingError(optionInfo, ParsingIssueType.InvalidPath);
                            allVPRulesMet = false;
					}
				}
				else if (optionInfo.IsOutputPath) {
					if (optionInfo.IsDefined &&
						!optionInfo.IsMissingArgument && 
						!optionInfo.HasInvalidArgument &&
                        !optionInfo.HasIncompatibleArgument &&
						!OutputPathAppearsValid(optionInfo.MemberValue)) {
                            optionInfo.HasInvalidPath = true;
						    AddParsingError(optionInfo, ParsingIssueType.InvalidPath);
						    allVPRulesMet = false;
					}
				}
			}
			
			return allVPRulesMet;
		}
		
		/// <summary>
		/// A null value passes, as does any value that is not a string, string array or List of
		/// strings; collections fail at the first missing entry.
		/// </summary>
		private bool InputPathExists(Object memberValue) {
			var result = true;
			if (memberValue != null) {
				if (memberValue is string) {
					var filepath = memberValue as string;
					if (!PathExists(filepath)) result = false;
				}
				else if (memberValue is string[]) {
					var filepathArray = memberValue as string[];
					foreach (string filepath in filepathArray) {
						if (!PathExists(filepath)) {
							result = false;
							break;
						}
					}
				}
				else if (memberValue is List<string>) {
					var filepathList = memberValue as List<string>;
					foreach (string filepath in filepathList) {
						if (!PathExists(filepath)) {
							result = false;
							break;
						}
					}
				}				
			}
			return result;
		}
		
		/// <summary>
		/// Either a file or a directory satisfies the check, and any exception from the file system
		/// calls counts as missing.
		/// </summary>
		private bool PathExists(string filepath) {
			var result = true;

			try {
				if (!File.Exists(filepath)) {
				  if (!Directory.Exists(filepath)) {
					result = false;
				  }
				};
			} catch {
				result = false;
			}
			return result;
		}
        
		/// <summary>
		/// Same shape as InputPathExists, with PathAppearsValid as the test for each entry.
		/// </summary>
		private bool OutputPathAppearsValid(Object memberValue) {
			var result = true;
			if (memberValue != null) {
				if (memberValue is string) {
					var filepath = memberValue as string;
					if (!PathAppearsValid(filepath)) {
						result = false;
					}
				}
				else if (memberValue is string[]) {
					var filepathArray = memberValue as string[];
					foreach (string filepath in filepathArray) {
						if (!PathAppearsValid(filepath)) {
							result = false;
							break;
						}
					}
				}
				else if (memberValue is List<string>) {
					var filepathList = memberValue as List<string>;
					foreach (string filepath in filepathList) {
						if (!PathAppearsValid(filepath)) {
							result = false;
							break;
						}
					}
				}				
			}
			return result;
		}
		
		/// <summary>
		/// An existing path is checked as what it is; a missing one is treated as a file if it has
		/// an extension and as a directory otherwise, so "out/report.txt" is a file and "out/logs"
		/// a directory.
		/// </summary>
		private static bool PathAppearsValid(string filepath) {
			var result = true;
			try {
				FileSystemInfo fileSystemInfo;
				if (!File.Exists(filepath)) {
					if (!Directory.Exists(filepath)) {
						if (!Path.HasExtension(filepath)) {
							fileSystemInfo = new DirectoryInfo(filepath);
						}
						else {
							fileSystemInfo = new FileInfo(filepath);
						}
					}
					else {
						fileSystemInfo = new DirectoryInfo(filepath);
					}
				}
				else {
					fileSystemInfo = new FileInfo(filepath);
				}
				FileSystemInfo parent = fileSystemInfo;
				if (parent.Exists) {
					// The mask keeps the read-only and directory bits and equals ReadOnly only for
					// a read-only item that is not a directory, so read-only directories still
					// pass.
					if((parent.Attributes & (FileAttributes.ReadOnly | FileAttributes.Directory)) == FileAttributes.ReadOnly)
						result = false;
				}
				else {
					// A path that does not exist yet passes only if its containing directory
					// exists: "out/report.txt" passes when "out" exists and fails otherwise.
					DirectoryInfo pathParent = (parent is FileInfo) ? ((FileInfo)parent).Directory : ((DirectoryInfo)parent).Parent;
					if (pathParent == null || !pathParent.Exists) {
						result = false;
					}
				}
				
			} catch {
				// A malformed or null path can make the constructors or checks above throw, and
				// any such exception makes the path invalid.
				result = false;
			}
			return result;
		}

		private void AddParsingError(OptionInfo optionWithError, ParsingIssueType parsingIssueType) {
			if (Options != null) {
				var parsingError = new ParsingIssue(optionWithError.ShortName, optionWithError.LongName) {
					ParsingIssueType = parsingIssueType
				};
				// Duplicates are kept out of the error list, as decided by ParsingIssue's own
				// equality; the info list below has no such check.
				if (!Options.ParsingErrorList.Contains(parsingError)) {
						Options.ParsingErrorList.Add(parsingError);
				}
			}
		}
		
		private void AddParsingInfo(OptionInfo optionWithInfo, ParsingIssueType parsingIssueType) {
			if (Options != null) {
				var parsingInfo = new ParsingIssue(optionWithInfo.ShortName, optionWithInfo.LongName) {
					ParsingIssueType = parsingIssueType
				};
				Options.ParsingInfoList.Add(parsingInfo);
			}
		}


		#endregion
		
		/// <summary>
		/// The enumerator starts before the first argument, so MoveNext must be called before
		/// ParseCurrentItem.
		/// </summary>
		internal CLineParser(CommandLineOptionsBase options, CommandLineParserSettings settings, string[] args) {
			Options = options;
			Settings = settings;
			OptionInfoMap = OptionInfoMap.CreateMap(options, settings);
			CommandLineEnumerator = new CLineEnumerator(args);
		}
	}
}
