/*
 * Runs one scripted action by reflection: it loads an assembly from the application folder, finds
 * the named type and method, creates an instance and invokes the method. The method's return
 * value, read as a bool, is the result. Any failure along the way gives false.
 */
using System;
using System.Reflection;

namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    public class ActionHandler
    {

        private ActionHandler() { }


        #region Public Method	
		
        /// <summary>
        /// 执行脚本Action
        /// </summary>
        /// <param name="p_objAction">指定脚本Action</param>
        /// <returns>执行是否成功</returns>
        public static bool blnTakeAction(Action p_objAction)
        {
            bool blnSuccess = false;

            if (p_objAction == null)
                return blnSuccess;

            Assembly assemb = null;
            object[] objParam = null;
            Type typ = null;
            MethodInfo mf = null;
            object objActionInstance = null;
            object objResult = null;
            try
            {
                assemb = Assembly.LoadFrom(CommonTools.strApplicationPath + p_objAction.strAssembly);
                // An empty or missing parameter list passes null, which Invoke accepts for a
                // method without parameters.
                objParam = (p_objAction.arlActionParam != null && p_objAction.arlActionParam.Count > 0) ? objParam = p_objAction.arlActionParam.ToArray() : null;

                typ = assemb.GetType(p_objAction.strType);
                mf = typ.GetMethod(p_objAction.strMethod);

                // The type needs a public parameterless constructor, or this throws and the action
                // counts as failed.
                objActionInstance = Activator.CreateInstance(typ);

                objResult = mf.Invoke(objActionInstance, objParam);

                // A null or non-bool return fails this cast and lands in the catch as false.
                blnSuccess = (bool)objResult;
            }
            catch (Exception)
            {
                blnSuccess = false;
            }

            return blnSuccess;
        }
		
		#endregion Public Method
    }
}
