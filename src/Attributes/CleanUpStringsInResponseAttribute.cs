/*
 * Trims leading and trailing whitespace from the public writable string properties of an action's
 * returned object graph after the action runs. OnActionExecuted takes the value out of an
 * ObjectContent response and hands it to Process. Process walks public instance properties by
 * reflection and trims non-null strings in place. It passes each element of any property whose
 * type implements IEnumerable back to itself, and recurses into every other property value. The
 * object is changed before the formatter writes it, so the client receives the trimmed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Newtonsoft.Json;

namespace VetWebApi.Attributes
{
    public class CleanUpStringsInResponseAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            // Responses whose content is not ObjectContent, and actions with no response, are left
            // untouched.
            var returned = actionExecutedContext.Response?.Content as ObjectContent;
            if (returned != null)
            {
                Process(returned.Value);
            }
            
        }

        public static void Process(object target)
        {
            if (target == null)
                return;
           
            // Only properties with a public setter taking exactly one argument are visited, so
            // indexers, whose setters take the index as well, are skipped.
            foreach (var prop in
                target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                     .Where(x => x.CanWrite && x.GetSetMethod(false) != null && x.GetSetMethod().GetParameters().Length == 1))
            {
                if (prop.PropertyType == typeof(string))
                {

                    var valueFromClient = prop.GetValue(target) as string;
                    if (valueFromClient != null)
                    {
                        var cleanValue = valueFromClient.Trim();
                        prop.SetValue(target, cleanValue);
                    }
                    
                }
                
               
                // A string property also implements IEnumerable, so after trimming, its characters
                // are enumerated and each boxed char goes to Process, where no writable properties
                // are found.
                if (IsEnumerableType(prop.PropertyType))
                {
                    var collection = prop.GetValue(target) as IEnumerable;
                    if (collection != null)
                    {
                        foreach (var element in collection)
                        {
                            Process(element);
                        }
                    }
                }
                else
                {
                    Process(prop.GetValue(target));
                }
                
            }
           
        }
        /// <summary>
        /// Only the type's implemented interfaces are checked, so a property declared as
        /// IEnumerable itself reports false and is recursed into as a single object.
        /// </summary>
        public static bool IsEnumerableType(Type type)
        {
            return (type.GetInterfaces().Contains(typeof(IEnumerable)));
        }
    }
}
