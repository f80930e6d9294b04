namespace CGeometrica
{
    /// <summary>
    /// Nodo de un árbol de transformaciones rígidas: cada nodo guarda su transformada local y la
    /// matriz completa (la del padre por la local) con su inversa.
    /// </summary>
    public interface IRigidNode
    {
        IRigidNode TParent { get; set; }
        bool TAddTNode(IRigidNode n);
        bool TRemoveTNode(IRigidNode n);
        CRigidTransform TTransform { get; }
        CMatrix TCompleteMatrix { get; }
        CMatrix TCompleteMatrixInverse { get; }
        void TUpdateTranform();
    }
}
