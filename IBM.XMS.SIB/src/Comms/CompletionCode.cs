/*
 * Lets code pick out the kind of SIException by member name rather than by number. No number is
 * written here: each member takes its value from a CommsConstants constant, so a change there
 * carries over, and two constants sharing one value would give one code two names.
 */
namespace IBM.XMS.SIB.Comms
{
	/// <summary>
	/// The completion code carried by an Exception segment: which SIException the peer raised.
	/// The values are the SI_* codes of CommsConstants.
	/// </summary>
	enum CompletionCode : short
	{
		/// <summary>
		/// The underlying type is short, so each constant must fit in a short. Casting a code that
		/// has no member here to this enum does not throw; it gives an unnamed value, which a
		/// switch sends to its default.
		/// </summary>
		NoException = CommsConstants.SI_NO_EXCEPTION,
		Exception = CommsConstants.SI_EXCEPTION,
		IncorrectCallException = CommsConstants.SI_INCORRECT_CALL_EXCEPTION,
		InvalidDestinationPrefixException = CommsConstants.SI_INVALID_DESTINATION_PREFIX_EXCEPTION,
		DiscriminatorSyntaxException = CommsConstants.SI_DISCRIMINATOR_SYNTAX_EXCEPTION,
		SelectorSyntaxException = CommsConstants.SI_SELECTOR_SYNTAX_EXCEPTION,
		InsufficientDataForFactoryTypeException = CommsConstants.SI_INSUFFICIENT_DATA_FOR_FACT_EXCEPTION,
		AuthenticationException = CommsConstants.SI_AUTHENTICATION_EXCEPTION,
		NotPossibleInCurrentConfigurationException = CommsConstants.SI_NOT_POSSIBLE_IN_CUR_CONFIG_EXCEPTION,
		/// <summary>
		/// Member names and constant names differ in places, such as NOT_AUTHORISED here, FACT for
		/// factory and DURSUB for durable subscription.
		/// </summary>
		NotAuthorizedException = CommsConstants.SI_NOT_AUTHORISED_EXCEPTION,
		SessionUnavailableException = CommsConstants.SI_SESSION_UNAVAILABLE_EXCEPTION,
		SessionDroppedException = CommsConstants.SI_SESSION_DROPPED_EXCEPTION,
		DurableSubscriptionAlreadyExistsException = CommsConstants.SI_DURSUB_ALREADY_EXISTS_EXCEPTION,
		DurableSubscriptionMismatchException = CommsConstants.SI_DURSUB_MISMATCH_EXCEPTION,
		DurableSubscriptionNotFoundException = CommsConstants.SI_DURSUB_NOT_FOUND_EXCEPTION,
		ConnectionUnavailableException = CommsConstants.SI_CONNECTION_UNAVAILABLE_EXCEPTION,
		ConnectionDroppedException = CommsConstants.SI_CONNECTION_DROPPED_EXCEPTION,
		DestinationLockedException = CommsConstants.SI_DESTINATION_LOCKED_EXCEPTION,
		TemporaryDestinationNotFoundException = CommsConstants.SI_TEMPORARY_DEST_NOT_FOUND_EXCEPTION,
		ResourceException = CommsConstants.SI_RESOURCE_EXCEPTION,
		LimitExceededException = CommsConstants.SI_LIMIT_EXCEEDED_EXCEPTION,
		ConnectionLostException = CommsConstants.SI_CONNECTION_LOST_EXCEPTION,
		RollbackException = CommsConstants.SI_ROLLBACK_EXCEPTION,
		ErrorException = CommsConstants.SI_ERROR_EXCEPTION
	}
}
