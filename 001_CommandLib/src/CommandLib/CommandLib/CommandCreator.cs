/*
 * Builds compiled factory delegates for command types. The first public constructor found by
 * reflection is wrapped in an expression tree that takes an object array, casts each element to
 * the matching parameter type and calls new, so later creation needs no reflection.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace CommandLib
{
    public static class CommandCreator
    {
        public delegate ICommand CommandCreatorDlgt(params object[] args);

        public static CommandCreatorDlgt GetObjectCreator(Assembly assm, string typeName, object[] args)
        {
            return GetObjCreator(assm, typeName, args);
        }

        public static CommandCreatorDlgt GetObjCreator(Assembly assm, string typeName, params object[] args)
        {
            Type type = assm.GetType(typeName);
            return GetObjCreator(type, args);
        }

        public static CommandCreatorDlgt GetObjCreator(Type type) => GetObjCreator(type, null);
        public static CommandCreatorDlgt GetObjCreator(Type type, params object[] args)
        {
            // Only the first constructor is used. If the type has no public constructor, First
            // throws.
            ConstructorInfo ctor = type.GetConstructors().First();
            ParameterInfo[] ctorParams = ctor.GetParameters();

            // Create linq expression: args =>  new commandType(arg0, arg1, ..., argn), where argi has type of ctor parameter
            ParameterExpression objectOfParams = Expression.Parameter(typeof(object[]), "args");
            var ctorParamExpressions = new Expression[ctorParams.Length];
            // Slot i is cast to parameter i's type, so args must supply every constructor argument
            // in order. For example, a (string, int) constructor needs a string in args[0] and a
            // boxed int in args[1].
            for (int i = 0; i < ctorParams.Length; ++i)
                ctorParamExpressions[i] = Expression.Convert(Expression.ArrayIndex(objectOfParams, Expression.Constant(i)), ctorParams[i].ParameterType);

            NewExpression newExpression = Expression.New(ctor, ctorParamExpressions);
            var lambda = Expression.Lambda(typeof(CommandCreatorDlgt), newExpression, objectOfParams);
            return (CommandCreatorDlgt)lambda.Compile();
        }
    }
}
