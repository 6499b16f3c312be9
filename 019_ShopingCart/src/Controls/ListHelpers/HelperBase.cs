/*
 * Base class for the list helpers. It holds the factory that supplies the shared entity context
 * and the web URL, runs delegates under elevated privileges with a temporary entity context, and
 * builds OR predicates for LINQ queries. Subclasses read data only through EntityContext, which
 * reads the factory's current context each time. Because of that, a context swapped by RunElevated
 * is the one seen by any helper call made inside the elevated delegate.
 */
namespace ShopingCart.Controls.ListHelpers {
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using CysaRix.SharePoint.Common;

    #endregion

    #region HelperBase

    public class HelperBase {
        #region constructor

        public HelperBase(HelperFactory helperFactory) {
            Ctx = helperFactory;
        }

        #endregion

        #region properties

        /// <summary>
        /// Helper factory.
        /// </summary>
        protected HelperFactory Ctx { get; set; }

        /// <summary>
        /// Shopping cart entities model.
        /// </summary>
        protected EntitiesDataContext EntityContext {
            // This is not cached. Each access returns whatever context the factory holds at that
            // moment.
            get { return Ctx.EntityContext; }
        }

        /// <summary>
        /// SharePoint list.
        /// </summary>
        protected SPList _list;
        protected SPList List {
            get {
                return _list;
            }
            set {
                _list = value;
            }
        }

        #endregion

        /// <summary>
        /// Run methods with elevated privileges.
        /// </summary>
        /// <param name="secureCode"></param>
        protected void RunElevated(SPSecurity.CodeToRunElevated secureCode) {
            // The URL is captured before elevation so that the delegate opens the site at the same
            // web the factory points to.
            string strUrl = Ctx.WebUrl;

            HttpContext currentContext = HttpContext.Current;
            try {
                // The caller's HttpContext is cleared only when a SharePoint context exists. The
                // finally block restores it under the same check.
                if (SPContext.Current != null) {
                    HttpContext.Current = null;
                }

                // This delegate runs under elevated privileges. It opens its own site and web from
                // the URL, so the objects it uses carry the elevated identity.
                SPSecurity.CodeToRunElevated elevatedCode = delegate() {
                    using (SPSite elevatedSite = new SPSite(strUrl)) {
                        using (SPWeb elevatedWeb = elevatedSite.OpenWeb()) {
                            elevatedWeb.AllowUnsafeUpdates = true;
                            HttpRequest request = new HttpRequest(string.Empty, elevatedWeb.Url, string.Empty);
                            HttpContext.Current = new HttpContext(request, new HttpResponse(new System.IO.StringWriter()));
                            SPControl.SetContextWeb(HttpContext.Current, elevatedWeb);

                            // The factory's current context is saved and replaced with a new one
                            // built from the web URL. Helpers used by secureCode therefore query
                            // through a context created inside the elevated scope.
                            EntitiesDataContext rewriteEntityContext = Ctx.EntityContext;
                            Ctx.EntityContext = new EntitiesDataContext(Ctx.WebUrl);

                            try {
                                secureCode.Invoke();
                            } finally {
                                // This restore runs whether secureCode returns normally or throws.
                                Ctx.EntityContext.Dispose();
                                // The temporary context has been disposed, and the saved one is
                                // put back. The factory ends up holding the same context it had
                                // before the call.
                                Ctx.EntityContext = rewriteEntityContext;
                            }
                        }
                    }
                };

                SecurityUtility.RunWithElevatedPrivileges(elevatedCode);
            } catch (Exception ex) {
                throw ex;
            } finally {
                // This restore depends on SPContext.Current as it stands after the elevated code
                // has run.
                if (SPContext.Current != null) {
                    HttpContext.Current = currentContext;
                }
            }
        }

        /// <summary>
        /// Builds Or expression.
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="valueSelector"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        protected Expression<Func<TElement, bool>> BuildOrExpressionEqual<TElement, TValue>(
            Expression<Func<TElement, TValue>> valueSelector,
            IEnumerable<TValue> values
        ) {
            if (null == valueSelector) { throw new ArgumentNullException("valueSelector"); }
            if (null == values) { throw new ArgumentNullException("values"); }

            // The selector's own parameter is reused as the lambda parameter, so the selector body
            // can be embedded directly.
            ParameterExpression p = valueSelector.Parameters.Single();
            // With no values, this returns a predicate that is always false, built on a fresh
            // parameter.
            if (!values.Any()) {
                ParameterExpression e = Expression.Parameter(typeof(TElement), "e");
                return Expression.Lambda<Func<TElement, bool>>(Expression.Constant(false, typeof(bool)), e);
            }

            // For values {1, 2, 3}, this yields selector==1, selector==2 and selector==3, each
            // compared with a constant typed as TValue.
            var equals = values.Select(value =>
                (Expression)Expression.Equal(valueSelector.Body, Expression.Constant(value, typeof(TValue)))
            );
            // The comparisons are folded left with Expression.Or: ((selector==1 | selector==2) |
            // selector==3).
            var body = equals.Aggregate((accumulate, equal) => Expression.Or(accumulate, equal));
            return Expression.Lambda<Func<TElement, bool>>(body, p);
        }

        /// <summary>
        /// Builds Or contains expression.
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="properties"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        protected Expression<Func<TElement, bool>> BuildOrExpressionContains<TElement, TValue>(string[] properties, IEnumerable<TValue> values) {
            // properties must hold at least two property names on TElement. Each of those
            // properties must be of type TValue for the Contains call to bind.
            ParameterExpression p = Expression.Parameter(typeof(TElement), "p");
            Expression expLeft = Expression.Property(p, properties[0]);
            Expression expRight = Expression.Property(p, properties[1]);

            // This looks up an instance Contains on TValue that takes a single TValue, such as
            // string.Contains(string).
            MethodInfo containsMethod = typeof(TValue).GetMethod("Contains", new Type[] { typeof(TValue) });

            // For each value, the result is first.Contains(value) | second.Contains(value).
            var expressions = values.Select(value => {
                MethodCallExpression exLeft = Expression.Call(expLeft, containsMethod, Expression.Constant(value, typeof(TValue))
                );

                return Expression.Or(exLeft, Expression.Call(expRight, containsMethod, Expression.Constant(value, typeof(TValue))));
            });

            // Aggregate has no seed here, so an empty values sequence throws
            // InvalidOperationException instead of producing a predicate.
            var body = expressions.Aggregate((accumulate, equal) => Expression.Or(accumulate, equal));

            return Expression.Lambda<Func<TElement, bool>>(body, p);
        }
    }

    #endregion

}
