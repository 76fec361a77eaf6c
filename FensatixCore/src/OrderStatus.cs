namespace Fensatix.Core
{
    /// <summary>
    /// A collection of  values corresponding to the state of an instance of the <see cref="OrderTransaction"/> class.
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>
        /// Default state of all the <see cref="OrderTransaction"/> instances.It is before any action on the instance.
        /// </summary>
        Default,
        ///<summary>
        ///It means the order wasnt approved or completed by the management.It can be because of a procress followed by the company or the one in charge of crafting the orders.
        /// </summary>
      
        Declined,
        /// <summary>
        /// The order is approved by the management or the product is auto ordered.This is necessary for all the orders.
        /// </summary>
        Approved,
        /// <summary>
        /// It is the state when the system has sent the order to the supplier on behalf of the account manager.
        /// </summary>
        Sent,
        /// <summary>
        /// It is the state when the system has received the order from the supplier through the account manager of the store.
        /// </summary>
        Filled
    }
}
