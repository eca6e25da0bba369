/*
 * Lets five grid server-mode operations (fetching keys, counting rows, listing unique values,
 * preparing child groups and preparing top group info) be answered by one custom OData request
 * instead of the standard queries. CreateDataSourceWrapper routes the source's GetSource and
 * DismissSource events to handlers that attach or detach five extender hooks around the base
 * handlers. Each hook packs its event arguments into a parameter container. GetExtendedResult
 * serializes that container into an $extended query option, runs the request through the context's
 * ExecuteAsync method, and deserializes the first returned string. When the result is null, the
 * event is left unhandled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Data.Helpers;
using DevExpress.Data.ODataLinq;
using DevExpress.Xpf.Core.ServerMode;
using DevExpress.Xpf.Core.ServerMode.Native;

namespace MelnoTec.DMS {
	internal class ODataInstantFeedbackDataSourceEx : ODataInstantFeedbackDataSource {
		public ODataInstantFeedbackDataSourceEx()
			: base() {
		}
		
		/// <summary>
		/// The wrapper gets one lambda per operation on the inner source. The subscribe and
		/// unsubscribe lambdas use the Ex handlers, so the extender hooks come and go with the
		/// source.
		/// </summary>
		protected override WcfInstantFeedbackDataSourceWrapper CreateDataSourceWrapper() {
			return new WcfInstantFeedbackDataSourceWrapper(
				() => new ODataInstantFeedbackSource(),
				a => ((ODataInstantFeedbackSource)a).Refresh(),
				(a, b) => ((ODataInstantFeedbackSource)a).AreSourceRowsThreadSafe = b,
				(a, b) => ((ODataInstantFeedbackSource)a).DefaultSorting = b,
				(a, b) => ((ODataInstantFeedbackSource)a).KeyExpressions = CreateKeyExpressionArray(KeyExpression),
				a => ((ODataInstantFeedbackSource)a).GetSource += new EventHandler<GetSourceEventArgs>(Data_GetSourceEx),
				a => ((ODataInstantFeedbackSource)a).DismissSource += new EventHandler<GetSourceEventArgs>(Data_DismissSourceEx),
				a => ((ODataInstantFeedbackSource)a).GetSource -= new EventHandler<GetSourceEventArgs>(Data_GetSourceEx),
				a => ((ODataInstantFeedbackSource)a).DismissSource -= new EventHandler<GetSourceEventArgs>(Data_DismissSourceEx),
				(a, b) => ((ODataInstantFeedbackSource)a).FixedFilterString = b);
		}

		protected void Data_GetSourceEx(object sender, GetSourceEventArgs e) {
			// Data_DismissSourceEx removes exactly these five hooks, so the two lists must be
			// changed together.
			e.Extender.CustomFetchKeys += ExtenderOnCustomFetchKeys;
			e.Extender.CustomGetCount += ExtenderOnCustomGetCount;
			e.Extender.CustomGetUniqueValues += ExtenderOnCustomGetUniqueValues;
			e.Extender.CustomPrepareChildren += ExtenderOnCustomPrepareChildren;
			e.Extender.CustomPrepareTopGroupInfo += ExtenderOnCustomPrepareTopGroupInfo;
			Data_GetSource(sender, e);
		}

		protected void Data_DismissSourceEx(object sender, GetSourceEventArgs e) {
			e.Extender.CustomFetchKeys -= ExtenderOnCustomFetchKeys;
			e.Extender.CustomGetCount -= ExtenderOnCustomGetCount;
			e.Extender.CustomGetUniqueValues -= ExtenderOnCustomGetUniqueValues;
			e.Extender.CustomPrepareChildren -= ExtenderOnCustomPrepareChildren;
			e.Extender.CustomPrepareTopGroupInfo -= ExtenderOnCustomPrepareTopGroupInfo;
			Data_DismissSource(sender, e);
		}

		/// <summary>
		/// For example, "Id;Code" gives ["Id", "Code"]. A null input stays null rather than
		/// becoming an empty array.
		/// </summary>
		internal static string[] CreateKeyExpressionArray(string keyExpressions) {
			if(keyExpressions == null) return null;
			return keyExpressions.Split(';');
		}

		private void ExtenderOnCustomFetchKeys(object sender, CustomFetchKeysEventArgs e) {
			// KeyExpressionField is parsed as a criteria list and sent with the page's filter,
			// order, skip and take.
			var parameters = new ExtendedDataParametersContainer(CriteriaOperator.ParseList(this.KeyExpressionField, new object[0]), e.Where, e.Order, e.Skip, e.Take);
			var result = GetExtendedResult(parameters);
			if(result != null) {
				e.Result = result.GetKeys();
				e.Handled = true;
			}
		}

		private void ExtenderOnCustomGetCount(object sender, CustomGetCountEventArgs e) {
			var parameters = new ExtendedDataParametersContainer(e.Where);
			var result = GetExtendedResult(parameters);
			if(result != null) {
				e.Result = result.GetCount();
				e.Handled = true;
			}
		}

		private void ExtenderOnCustomGetUniqueValues(object sender, CustomGetUniqueValuesEventArgs e) {
			var parameters = new ExtendedDataParametersContainer(e.Expression, e.MaxCount, e.Where);
			var result = GetExtendedResult(parameters);
			if(result != null) {
				e.Result = result.GetUniqueValues();
				e.Handled = true;
			}
		}

		private void ExtenderOnCustomPrepareChildren(object sender, CustomPrepareChildrenEventArgs e) {
			var parameters = new ExtendedDataParametersContainer(e.GroupWhere, e.GroupByDescriptor, e.Summaries);
			var result = GetExtendedResult(parameters);
			if(result != null) {
				e.Result = result.GetChildren();
				e.Handled = true;
			}
		}

		private void ExtenderOnCustomPrepareTopGroupInfo(object sender, CustomPrepareTopGroupInfoEventArgs e) {
			var parameters = new ExtendedDataParametersContainer(e.Where, e.Summaries);
			var result = GetExtendedResult(parameters);
			if(result != null) {
				e.Result = result.GetTopGroupInfo();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Returns null when there is no BaseUri or when any step throws. Every exception is logged
		/// here and swallowed, so callers only need to check for null.
		/// </summary>
		private ExtendedDataResultContainer GetExtendedResult(ExtendedDataParametersContainer parameters) {
			try {
				// This throw lands in the catch below and comes out as a logged null.
				if (this.ContextField == null || this.QueryField == null) throw new InvalidOperationException("The ContextField and QueryField properties should be specified.");
				var providerUriString = GetProviderUri(this.ContextField);
				if (providerUriString == null) return null;
				// The slash is needed so appending the query name forms a path segment:
				// ".../odata" becomes ".../odata/" and then ".../odata/Orders".
				if (!providerUriString.EndsWith("/")) providerUriString += "/";
				var serializedParameters = ExtendedDataHelper.Serialize<ExtendedDataParametersContainer>(parameters);
				// The URI has the form
				// {base}{query}?$expand=HasFeedback&$select=HasFeedback&$extended={serialized
				// parameters}.
				var queryUri = new Uri(string.Format("{0}{1}?$expand={2}&$select={3}&$extended={4}", providerUriString, GetQueryName(GetRequestUri(this.QueryField)), "HasFeedback", "HasFeedback", serializedParameters));
				// Only the first string in the response is read.
				return ExtendedDataHelper.Deserialize<ExtendedDataResultContainer>(GetData(this.ContextField, queryUri).FirstOrDefault());
			} catch (Exception e) {
				Common.Logging.WriteException(e);
				return null;
			}
		}

		/// <summary>
		/// Reflection lets any context type work as long as it exposes a BaseUri property. A
		/// missing property or a non-Uri value gives null, and then no request is sent.
		/// </summary>
		private string GetProviderUri(object context) {
			var property = context.GetType().GetProperty("BaseUri");
			if (property == null) return null;
			var value = property.GetValue(context, null) as Uri;
			return value != null ? value.AbsoluteUri : null;
		}

		/// <summary>
		/// Reads RequestUri by reflection and returns null when the property is absent or is not a
		/// Uri.
		/// </summary>
		private Uri GetRequestUri(object query) {
			var uriProperty = query.GetType().GetProperty("RequestUri");
			if (uriProperty == null) return null;
			var value = uriProperty.GetValue(query, null) as Uri;
			return value ?? null;
		}

		/// <summary>
		/// On every call, builds and compiles a lambda that casts the context to its runtime type
		/// and calls its public ExecuteAsync overload whose parameters are all Uri, closed over
		/// string.
		/// </summary>
		private IEnumerable<string> GetData(object context, Uri queryUri) {
			var contextType = context.GetType();
			ParameterExpression contextParameter = Expression.Parameter(typeof(object), "context");
			UnaryExpression typedContextInstance = Expression.Convert(contextParameter, contextType);
			ParameterExpression uriParameter = Expression.Parameter(typeof(Uri), "queryUri");
			var method = contextType.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(a =>
			{
				if(a.Name == "ExecuteAsync") {
					return a.GetParameters().All(b => b.ParameterType == typeof(Uri));
				}
				return false;
				}).FirstOrDefault().MakeGenericMethod(typeof(string));
			var methodCall = Expression.Call(typedContextInstance, method, uriParameter);
			var lambda = Expression.Lambda<Func<object, Uri, IEnumerable<string>>>(methodCall, contextParameter, uriParameter);
			return lambda.Compile().Invoke(context, queryUri);
		}

		/// <summary>
		/// The last path segment becomes the query name, minus a trailing ".json". For example,
		/// "/odata/Orders.json" gives "Orders".
		/// </summary>
		internal static string GetQueryName(Uri requestUri) {
			string queryName = requestUri.AbsolutePath.Split('/').Last();
			if(queryName.EndsWith(".json"))
				queryName = queryName.Substring(0, queryName.Length - ".json".Length);
			return queryName;
		}
	}
}
